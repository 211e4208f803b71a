/*
 * Drives a repair page whose view model arrives through DataContext. When the control loads, it
 * takes that view model, has it fill the OS name list and return the first OS, and then loads
 * driver data. The OS combo box shows that list, and each selection clears the previous OS and HAL
 * data and fetches the chosen OS by its index. Selecting a device enables the driver buttons, and
 * the action buttons show a message box naming the current OS or device. Every handler sends its
 * exceptions to HandleException, which logs them and can show an error box.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

using MelneRa.TelriRo.RecoveryApp.RecoveryWizard.ViewModel;
using MelneRa.Logger;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.View
{
    /// <summary>
    /// Interaction logic for RecoveryRepairPageView.xaml
    /// </summary>
    public partial class RecoveryRepairPageView : System.Windows.Controls.UserControl
    {
        // Get the logger instance
        private VLLogger logger;

        // OS that has focus on repair page; that is, OS displayed on this page to
        // have the details (such as OS Version, Sp, OS HAL, etc.) displayed of.
        private RepairViewModelOSs selectedOSObject;
        /// <summary>
        /// Set when a device row is selected; the driver buttons read it and do nothing while it is
        /// null.
        /// </summary>
        private RepairViewModelDevices selectedDriverObject;

        // Get the OSs that are on the recovery machine
        // This is used for the dropdown of OSs to use for repair
        private List<string> OSsOnRecoveryMachine = new List<string>();

        // Get the drop box reference
        private ComboBox OSsComboBoxRef = null;

        /// <summary>
        /// Null until RepairUserControl_Loaded reads it from DataContext.
        /// </summary>
        private RecoveryRepairPageViewModel RepairViewModel;


        /// <summary>
        /// InitializeComponent runs before the logger is created, so if it throws, HandleException
        /// finds logger null and shows the message box without logging.
        /// </summary>
        public RecoveryRepairPageView()
        {
            try
            {
				selectedDriverObject = null;
				selectedOSObject = null;
				this.InitializeComponent();
                this.logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
            }
            catch (Exception e)
            {
                this.HandleException(e, "Ctor exception:");
            }
        }

        private void OS_ComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ComboBox comboBox = sender as ComboBox;
                OSsComboBoxRef = comboBox;

                // The list is filled by GetAvailableOSsInfo during the UserControl Loaded event,
                // which WPF raises before this child's Loaded, so index 0 selects the first OS.
                comboBox.ItemsSource = OSsOnRecoveryMachine;
                // Setting the index raises SelectionChanged, which fetches the details of the
                // first OS.
                comboBox.SelectedIndex = 0;
                
            }
            catch (Exception ex)
            {
                this.HandleException(ex, "OS_ComboBox_Loaded exception:");
            }
        }

        private void OS_ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Cleared first so data from the previously selected OS is not left showing beside
                // the new one.
                ClearRepairPageOSData();
				ComboBox comboBox = sender as ComboBox;
                string value = comboBox.SelectedItem as string;
                int index = comboBox.SelectedIndex;

                // The OS is looked up by position, so the combo box items must stay in the order
                // GetAvailableOSsInfo added them.
                this.selectedOSObject = this.RepairViewModel.GetOSData(index);
                
            }
            catch (Exception ex)
            {
                this.HandleException(ex, "OS_ComboBox_SelectionChanged exception:");
            }
        }

        /// <summary>
        /// Clear out the data about OSs and HALs when user selects a new one
        /// so as to be ready for new data.
        /// </summary>
        private void ClearRepairPageOSData()
        {
            if (this.RepairViewModel != null)
                this.RepairViewModel.ClearRepairPageOSAndHALData();
        }

        private void RepairHALButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without a selected OS only an error is logged; no message box appears.
                if (selectedOSObject != null)
                    MessageBox.Show("Repair HAL button clicked for OS '" + this.selectedOSObject.OSName +"'");
                else
                    this.logger.LogMessage("UI: Error in RepairHALButton_Click() method - selectedOSObject is unexpectedly null", LogLevel.Error);
            }
            catch (Exception ex)
            {
                this.logger.LogMessage("UI: Exception error in RepairHALButton_Click()." , LogLevel.Error);
                this.HandleException(ex, "Exception error in RepairHALButton_Click().");
            }
        }

        private void RepairUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Get the OS or drop-down menu data
                this.RepairViewModel = this.DataContext as RecoveryRepairPageViewModel;

                // A DataContext that is null or of another type yields null here, which shows the
                // warning box below instead of loading any data.
                if (this.RepairViewModel != null)
                {
                    this.RepairViewModel.Recovery.logger.LogMessage("UI: Repair Page is loaded. Call method to get OS data.", LogLevel.Info);

                    // Fills OSsOnRecoveryMachine in place for the combo box and returns the OS to
                    // treat as selected; OS data is fetched before driver data, as the log lines
                    // state.
                    this.selectedOSObject = this.RepairViewModel.GetAvailableOSsInfo(OSsOnRecoveryMachine);

                    this.RepairViewModel.Recovery.logger.LogMessage("UI: Repair Page has OS data. Call method to get device driver data.", LogLevel.Info);

                    this.RepairViewModel.GetAvailableDriverInfo();
                }
                else
                {
                    MessageBox.Show("This page is unable to display OS or device driver information due to an error in software.\n" +
                        "(RepairUserControl_Loaded(), RepairViewModel = null)");
                }
            }
            catch (Exception exUserControlLoaded)
            {
                this.HandleException(exUserControlLoaded, "Exception error in RepairUserControl_Loaded() method.");
            }
        }

        private void deviceListView_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void deviceListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ListView thisListView = sender as ListView;
                object ourObject = thisListView.SelectedItem;

                // A null selected item, as when the selection is cleared, leaves the buttons and
                // selectedDriverObject as they were.
                if (ourObject != null)
                {
                    // The direct cast throws if the row is not a RepairViewModelDevices; the catch
                    // below logs and reports it.
                    RepairViewModelDevices driverDevice = (RepairViewModelDevices)ourObject;
                    this.selectedDriverObject = driverDevice;
                    this.ChangeDriverButton.IsEnabled = true;
                    this.DriverInfoButton.IsEnabled = true;
                    // The prefix test is case-sensitive: a status of "Ready (installed)" disables
                    // Repair, while "ready" or "Not Ready" enables it, since neither begins with
                    // "Ready".
                    if (driverDevice.deviceStatus.StartsWith("Ready"))
                        this.RepairDriverButton.IsEnabled = false;
                    else
                        this.RepairDriverButton.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                this.logger.LogMessage("UI: Exception error in deviceListView_SelectionChanged() event handler method.", LogLevel.Error);
                this.HandleException(ex, "deviceListView_SelectionChanged exception:");
            }
        }

        private void ChangeDriverButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (selectedDriverObject != null)
                    MessageBox.Show("Change Driver Button clicked for Device name = " + this.selectedDriverObject.deviceName);
            }
            catch (Exception ex)
            {
                this.HandleException(ex, "ChangeDriverButton_Click exception:");
            }
        }

        private void DriverInfoButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (selectedDriverObject != null)
                    MessageBox.Show("Driver Info Button clicked for Device name = " + this.selectedDriverObject.deviceName);
            }
            catch (Exception ex)
            {
                this.HandleException(ex, "DriverInfoButton_Click exception:");
            }
        }

        private void RepairDriverButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (selectedDriverObject != null)
                    MessageBox.Show("Repair Driver Button clicked for Device name = " + this.selectedDriverObject.deviceName);
            }
            catch (Exception ex)
            {
                this.HandleException(ex, "RepairDriverButton_Click exception:");
            }
        }

        /// <summary>
        /// Builds one log entry from the outer message, every inner message and a stack trace. It
        /// logs that entry when a logger exists and shows a message box only when msgBoxMessage is
        /// non-empty.
        /// </summary>
        public void HandleException(Exception ex, string msgBoxMessage = "")
        {
            string exMessage = "";
            string innerExMessage = "";
            string stackTrace = "";

            // Log messages in detail to the log file
            StackTrace st = new StackTrace();

            // The trace is captured fresh at this call, so it shows the path into HandleException,
            // not where ex was thrown.
            if (st != null)
            {
                stackTrace = "Stack trace : " + st.ToString();
            }
            if (ex != null)
            {
                // The outermost exception message
                exMessage = ex.Message;

                // Get the inner exception messages
                Exception inEx = ex.InnerException;
                // Inner messages are appended with no separator: two inner exceptions "A" and "B"
                // give "Inner exception : AInner exception : B".
                while (inEx != null)
                {
                    innerExMessage += "Inner exception : ";
                    innerExMessage += inEx.Message;

                    inEx = inEx.InnerException; // Get the next one, if there are more
                }
            }
            // Write to log file
            string fullExMessage = $"Exception encountered was: " + exMessage + "\n" + innerExMessage + "\n" + stackTrace;
            if (this.logger != null)
                logger.LogMessage(fullExMessage, LogLevel.Error);

            // Callers that pass a text get ex.Message appended on a new line when it is non-empty;
            // the default empty text suppresses the box.
            if (msgBoxMessage != null && msgBoxMessage.Length > 0)
            {
                if (ex.Message.Length > 0)
                    msgBoxMessage += "\nSpecific error was: " + ex.Message;
                MessageBox.Show(msgBoxMessage, "TelriRo Repair Window Exception Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
