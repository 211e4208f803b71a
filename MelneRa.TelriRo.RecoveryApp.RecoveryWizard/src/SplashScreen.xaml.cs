using System.Windows;
using System.Windows.Controls;
using MelneRa.TelriRo.RecoveryApp.RecoveryWizard.ViewModel;
using System.Windows.Threading;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard
{
    /// <summary>
    /// Interaction logic for SplashScreen.xaml
    /// </summary>
    public partial class SplashScreen : Window
    {
        /// <summary>
        /// Each splash window is given its own new SplashViewModel as DataContext.
        /// </summary>
        public SplashScreen()
        {
            InitializeComponent();
            this.DataContext = new SplashViewModel();
        }

    }
}
