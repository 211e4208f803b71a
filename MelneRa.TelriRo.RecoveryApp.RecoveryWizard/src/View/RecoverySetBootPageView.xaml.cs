using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System;
using System.Linq;
using MelneRa.Logger;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;
using MelneRa.TelriRo.RecoveryApp.RecoveryWizard.ViewModel;
using MelneRa.TelriRo.RecoveryApp.RecoveryLibrary;
using MelneRa.TelriRo.RecoveryApp.Tasks;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.View
{
    /// <summary>
    /// Interaction logic for RecoverySetBootPageView.xaml
    /// </summary>
    public partial class RecoverySetBootPageView : UserControl
    {

        /// <summary>
        /// Set only in UserControl_Loaded. TextBox_LostFocus dereferences it, so it relies on
        /// Loaded having run with this view model as the DataContext.
        /// </summary>
        public RecoverySetBootPageViewModel VMInstance;


        public RecoverySetBootPageView()
        {
            MelneRa.TelriRo.RecoveryApp.RecoveryLibrary.BindingTrace.SetTrace();
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            RecoverySetBootPageViewModel vm = DataContext as RecoverySetBootPageViewModel;

            VMInstance = vm;

           if (vm != null)
           {
               // Separate try blocks so GetOSLoadersFromBCDStore still runs when BuildVMData
               // throws.
               try
               {
                   vm.Recovery.logger.LogMessage("UI: Set Boot Page is loaded. Call BuildVMData()...", LogLevel.Normal, "VLLogger");
                   vm.BuildVMData();
               }
               catch (Exception ex)
               {
                   vm.Recovery.logger.LogMessage("Exception Error thrown by BuildVMData - error: {0}", ex.Message, LogLevel.Error, "VLLogger");

                   vm.HandleException(ex, "Exception error thrown from BuildVMData method on the Set Boot Order page.");
               }

               try
               {
                   vm.Recovery.logger.LogMessage("UI: Set Boot Page is loaded. Next call GetOSLoadersFromBCDStore()...", LogLevel.Normal, "VLLogger");
                   vm.GetOSLoadersFromBCDStore();
               }
               catch (Exception ex)
               {
                   vm.Recovery.logger.LogMessage("Exception Error thrown by GetOSLoadersFromBCDStore - error: {0}", ex.Message, LogLevel.Error, "VLLogger");

                   vm.HandleException(ex, "Exception error thrown from GetOSLoadersFromBCDStore method on the Set Boot Order page.");
               }
           }
           else
           {
               // With no view model there is no vm logger, so a logger instance is created here.
               VLLogger.CreateLoggerInstance("TelriRoRecovery").LogMessage("Error in UserControl_Loaded for Set Boot Order page - viewModel is set to null! ", LogLevel.Fatal, "VLLogger");
           }            
        }

        private void AddBootOrderTasks_Click(object sender, RoutedEventArgs e)
        {
            RecoverySetBootPageViewModel vm = DataContext as RecoverySetBootPageViewModel;

            // Exceptions are logged and passed to HandleException instead of leaving the click
            // handler.
            try
            {
                vm.CreateTasksForBootOrder();
            }
            catch (Exception ex)
            {
                vm.Recovery.logger.LogMessage("Exception Error thrown by CreateTasksForBootOrder - error: {0}", ex.Message, LogLevel.Error, "VLLogger");

                vm.HandleException(ex,"Exception error thrown from CreateTasksForBootOrder method on the Set Boot Order page.");
            }
        }

        private void BootOrderTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            VMInstance.LostFocus(sender);
        }
    }
}
