/*
 * Connects a backup-image selection page to its view model. On load it takes the view model from
 * DataContext and fills the path box and its label from the recovery's WimFileTopLevelPath. Both
 * the navigate button and the Enter key then ask the view model to open the folder at the shown
 * path.
 */
using MelneRa.TelriRo.RecoveryApp.RecoveryWizard.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelneRa.TelriRo.RecoveryApp.RecoveryLibrary;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.View
{
    /// <summary>
    /// Interaction logic for RecoverySelectBackupImagePageView.xaml
    /// </summary>
    public partial class RecoverySelectBackupImagePageView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Assigned in SelectBackupImageControl_Loaded; the button handler skips its work while it
        /// is null.
        /// </summary>
        MelneRa.TelriRo.RecoveryApp.RecoveryWizard.ViewModel.RecoverySelectBackupImagePageViewModel VMInstance;
        public RecoverySelectBackupImagePageView()
        {
            this.InitializeComponent();
        }
        private void Nav_Button_Click(object sender, RoutedEventArgs e)
        {
            if (this.VMInstance != null)
            {
                this.VMInstance.HideStatusGrid();
                string path = this.VMInstance.GetPathTextBox();
                this.VMInstance.OpenBackupFolderLocation(path);
            }
        }

        private void SelectBackupImageControl_Loaded(object sender, RoutedEventArgs e)
        {
            var _ViewModel = DataContext as RecoverySelectBackupImagePageViewModel;
            this.VMInstance = _ViewModel;

            // A null or empty path blanks both the box and the label, so no folder caption appears
            // without a path.
            if(_ViewModel.Recovery.WimFileTopLevelPath == null || _ViewModel.Recovery.WimFileTopLevelPath == "")
            {
                this.VMInstance.SetPathTextBox("");
                this.VMInstance.SetPathTextBoxLabel("");
            }
            else
            {
                this.VMInstance.SetPathTextBox(_ViewModel.Recovery.WimFileTopLevelPath);
                this.VMInstance.SetPathTextBoxLabel("Selected folder containing the TelriRo backup data to restore:");
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Enter)
            {
                // Reads the path straight from the control's Content instead of through
                // GetPathTextBox, and does not hide the status grid first.
                this.VMInstance.OpenBackupFolderLocation(this.PathTextBox.Content.ToString());
            }
        }
    }
}
