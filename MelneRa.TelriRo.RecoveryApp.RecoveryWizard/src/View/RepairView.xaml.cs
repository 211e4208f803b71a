using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Collections.ObjectModel;
using MelneRa.Logger;
using MelneRa.TelriRo.RecoveryApp.RecoveryWizard.ViewModel;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.View
{
    /// <summary>
    /// Interaction logic for RepairView.xaml
    /// </summary>
    public partial class RepairView : Window
    {
        /// <summary>
        /// Bound by the ListView in XAML through a RelativeSource to this window. The property
        /// raises no change notification, so the collection is created once and never replaced.
        /// Items added later still reach the view because it is an ObservableCollection.
        /// </summary>
        public ObservableCollection<RepairViewModelDevices> devInfoObsColl { get; set; }
        /// <summary>
        /// Item source for the OS combo box. The selected index, not the text, picks the HAL data
        /// that is shown.
        /// </summary>
        private List<string> OSsOnRecoveryMachine;
        VLLogger _logger;

        /// <summary>
        /// Last driver picked in the list. The Change, Info and Repair handlers do nothing while it
        /// is null.
        /// </summary>
        private RepairViewModelDevices selectedDriverObject;
        /// <summary>
        /// A null logger is replaced with one named "RepairWindow", so _logger is set from here on
        /// unless that creation throws.
        /// </summary>
        public RepairView(VLLogger logger)
        {
            try
            {
                if (null == logger)
                {
                    logger = VLLogger.CreateLoggerInstance("RepairWindow");
                }
                _logger = logger;
                _logger.LogMessage("UI: Repair Window ctor - opening Repair Window...", LogLevel.Info);

                selectedDriverObject = null;
                // Created before InitializeComponent because the ListView binding reads this
                // property and would not see a later replacement.
                devInfoObsColl = new ObservableCollection<RepairViewModelDevices>();

                InitializeComponent();
                // Only read in OS_ComboBox_Loaded, which runs after the constructor, so filling it
                // after InitializeComponent is early enough.
                OSsOnRecoveryMachine = new List<string>();
                OSsOnRecoveryMachine.Add("Windows 7");
                OSsOnRecoveryMachine.Add("Windows 8");
                OSsOnRecoveryMachine.Add("Windows Server 2012");
                OSsOnRecoveryMachine.Add("Windows Server 2008 R2 Enterprise [E:]");

                RepairViewModelDevices c1 = new RepairViewModelDevices();
                c1.deviceSrcFilePath = @"C:\Temp";
                c1.deviceStatus = "Ready 1";
                c1.deviceManufacturer = "ACME 1";
                c1.deviceName = "Widget 1";
                devInfoObsColl.Add(c1);

                RepairViewModelDevices c2 = new RepairViewModelDevices();
                c2.deviceSrcFilePath = @"C:\Temp";
                c2.deviceStatus = "Ready 2";
                c2.deviceManufacturer = "ACME 2";
                c2.deviceName = "Widget 2";
                devInfoObsColl.Add(c2);

                RepairViewModelDevices c3 = new RepairViewModelDevices();
                c3.deviceSrcFilePath = @"C:\Temp";
                c3.deviceStatus = "Not Ready 3";
                c3.deviceManufacturer = "ACME 3";
                c3.deviceName = "Widget 3";
                devInfoObsColl.Add(c3);

                RepairViewModelDevices c4 = new RepairViewModelDevices();
                c4.deviceSrcFilePath = @"C:\Temp";
                c4.deviceStatus = "Ready 4";
                c4.deviceManufacturer = "ACME 4";
                c4.deviceName = "Widget 4";
                devInfoObsColl.Add(c4);

                RepairViewModelDevices c5 = new RepairViewModelDevices();
                c5.deviceSrcFilePath = @"C:\Temp";
                c5.deviceStatus = "Ready 5";
                c5.deviceManufacturer = "ACME 5";
                c5.deviceName = "Widget 5";
                devInfoObsColl.Add(c5);

                // Repair All keeps its XAML default of disabled if any status does not start with
                // "Ready". With the entries above, "Not Ready 3" keeps it off. An empty list would
                // enable it.
                bool enableRepairAll = true;
                foreach (RepairViewModelDevices driver in devInfoObsColl)
                {
                    if (false == (driver.deviceStatus.StartsWith("Ready")))
                    {
                        enableRepairAll = false;
                    }
                }
                if (enableRepairAll)
                {
                    RepairAllDriversButton.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                // The constructor does not rethrow, so the caller still gets a window with
                // whatever was set up before the failure.
                this.HandleException(ex, "Ctor exception: ");
            }


        }

        /// <summary>
        /// Preselects the fourth entry only when there are at least four. Setting the index raises
        /// SelectionChanged, which fills the HAL panel.
        /// </summary>
        private void OS_ComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ComboBox cb = sender as ComboBox;

                cb.ItemsSource = OSsOnRecoveryMachine;

                if (cb.HasItems)
                {
                    if (cb.Items.Count >= 3 + 1)
                    {
                        cb.SelectedIndex = 3;
                    }
                }
                else
                {
                    cb.SelectedIndex = 0;
                }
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
                // Cleared first so that an index with no HAL data (anything but 1 or 3) shows an
                // empty panel rather than the previous OS's values and icons.
                this.ClearRepairPageHALData();

                ComboBox cb = sender as ComboBox;
                String selectedOS = (String)cb.SelectedItem;
                int index1 = cb.SelectedIndex;
                _logger.LogMessage("UI: Repair Window OS combo box selection changed. New index = {0}", Convert.ToString(index1), LogLevel.Info);

                this.GetHALData(index1);

            }
            catch (Exception ex)
            {
                this.HandleException(ex, "OS_ComboBox_SelectionChanged exception:");
            }
        }

        /// <summary>
        /// Only indices 1 and 3 have data, and any other index leaves the panel as cleared.
        /// Compatibility is exact string equality, so case and word order matter.
        /// </summary>
        private void GetHALData(int OSIndex)
        {
            try
            {
                if (OSIndex == 3)
                {
                    OSPlatformTextBlock.Text = "amd64 Edition / multi CPU";
                    // Tooltips mirror the text because the XAML trims these TextBlocks with an
                    // ellipsis.
                    OSPlatformTextBlock.ToolTip = OSPlatformTextBlock.Text;
                    HardwarePlatformTextBlock.Text = "amd64";
                    HardwarePlatformTextBlock.ToolTip = HardwarePlatformTextBlock.Text;
                    OSHALTextBlock.Text = "ACPI APIC";
                    OSHALTextBlock.ToolTip = OSHALTextBlock.Text;
                    RequiredHALTextBlock.Text = "ACPI APIC";
                    RequiredHALTextBlock.ToolTip = RequiredHALTextBlock.Text;
                    if (RequiredHALTextBlock.Text == OSHALTextBlock.Text)
                    {
                        HALIsCompatibleLabel.Visibility = System.Windows.Visibility.Visible;
                        greenCheckMarkImage.Visibility = System.Windows.Visibility.Visible;
                        RepairHALButton.IsEnabled = false;
                    }
                    else
                    {
                        HALIsNotCompatibleLabel.Visibility = System.Windows.Visibility.Visible;
                        redXImage.Visibility = System.Windows.Visibility.Visible;
                        RepairHALButton.IsEnabled = true;
                    }

                }
                else if (OSIndex == 1)
                {
                    OSPlatformTextBlock.Text = "Intel 64 bit edition / multi CPU";
                    OSPlatformTextBlock.ToolTip = OSPlatformTextBlock.Text;
                    HardwarePlatformTextBlock.Text = "Intel64";
                    HardwarePlatformTextBlock.ToolTip = HardwarePlatformTextBlock.Text;
                    OSHALTextBlock.Text = "ACPI APIC";
                    OSHALTextBlock.ToolTip = OSHALTextBlock.Text;
                    // These are the same words as the OS HAL in the other order, so the equality
                    // test fails, "not compatible" is shown and Repair HAL is enabled.
                    RequiredHALTextBlock.Text = "APIC ACPI";
                    RequiredHALTextBlock.ToolTip = RequiredHALTextBlock.Text;
                    if (RequiredHALTextBlock.Text == OSHALTextBlock.Text)
                    {
                        HALIsCompatibleLabel.Visibility = System.Windows.Visibility.Visible;
                        greenCheckMarkImage.Visibility = System.Windows.Visibility.Visible;
                        RepairHALButton.IsEnabled = false;
                    }
                    else
                    {
                        HALIsNotCompatibleLabel.Visibility = System.Windows.Visibility.Visible;
                        redXImage.Visibility = System.Windows.Visibility.Visible;
                        RepairHALButton.IsEnabled = true;
                    }
                }

            }
            catch (Exception ex)
            {
                this.HandleException(ex, "GetHALData exception:");
            }

        }

        private void RepairHALButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Repair HAL button clicked");
        }

        /// <summary>
        /// Hidden rather than Collapsed keeps the layout space of the icons and labels, so the grid
        /// does not shift as they toggle.
        /// </summary>
        private void ClearRepairPageHALData()
        {
            OSPlatformTextBlock.Text = "";
            OSPlatformTextBlock.ToolTip = OSPlatformTextBlock.Text;
            HardwarePlatformTextBlock.Text = "";
            HardwarePlatformTextBlock.ToolTip = HardwarePlatformTextBlock.Text;
            OSHALTextBlock.Text = "";
            OSHALTextBlock.ToolTip = OSHALTextBlock.Text;
            RequiredHALTextBlock.Text = "";
            RequiredHALTextBlock.ToolTip = RequiredHALTextBlock.Text;
            HALIsCompatibleLabel.Visibility = System.Windows.Visibility.Hidden;
            greenCheckMarkImage.Visibility = System.Windows.Visibility.Hidden;
            HALIsNotCompatibleLabel.Visibility = System.Windows.Visibility.Hidden;
            redXImage.Visibility = System.Windows.Visibility.Hidden;
        }

        private void RepairWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void RepairWindow_ContentRendered(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// The window has WindowStyle None and no title bar, so a left-button drag anywhere on it
        /// moves it.
        /// </summary>
        private void RepairWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            _logger.LogMessage("UI: The Repair Window is closing.", LogLevel.Info);
            this.Close();
        }

        private void ChangeDriverButton_Click(object sender, RoutedEventArgs e)
        {
            if (selectedDriverObject != null)
            {
                MessageBox.Show("Change Driver Button: Device name = " + selectedDriverObject.deviceName);
            }
        }
        private void listViewItem_MouseClick(object sender, RoutedEventArgs e)
        {
            // The DataContext cast throws if the item is not a RepairViewModelDevices. The catch
            // logs that and shows a message box.
            try
            {
                // do some stuff when a list view item is selected
                ListViewItem lv = sender as ListViewItem;
                // access item data from selected list view item here - via the DataContext; cast it into a type that this app works with
                RepairViewModelDevices rvmd = (RepairViewModelDevices)lv.DataContext;
                string mfg = rvmd.deviceManufacturer;
                string nm = rvmd.deviceName;
                string path = rvmd.deviceSrcFilePath;
                string stat = rvmd.deviceStatus;
                int index = this.deviceListView.SelectedIndex;
                if (lv.IsSelected)
                {
                    MessageBox.Show("Mouse clicked on selected item:  mfg = " + mfg + "  name = " + nm + "  path = " + path + "  status = " + stat);
                }
                else
                {
                    MessageBox.Show("Mouse clicked on UNselected item:  mfg = " + mfg + "  name = " + nm + "  path = " + path + "  status = " + stat);
                }
            }
            catch (Exception ex)
            {
                this.HandleException(ex, "listViewItem_MouseClick exception:");
            }
        }


        private void deviceListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                RepairViewModelDevices driver = (RepairViewModelDevices)this.deviceListView.SelectedItem;
                ListView listView = sender as ListView;

                RepairViewModelDevices selectedDriver = (RepairViewModelDevices)listView.SelectedItem;
                MessageBox.Show("ListView Selection Changed! from selected row: device name = " + selectedDriver.deviceName + "  mfg = " + selectedDriver.deviceManufacturer);
                _logger.LogMessage("UI: Repair Window Device Driver selection changed to device {0}", selectedDriver.deviceName, LogLevel.Info);

                // Stored for the button handlers, which act on this object rather than re-reading
                // the list selection.
                this.selectedDriverObject = selectedDriver;

                ChangeDriverButton.IsEnabled = true;
                DriverInfoButton.IsEnabled = true;
                // Repair Driver is offered only when the status does not start with "Ready", e.g.
                // "Not Ready 3". The match is case-sensitive.
                if (selectedDriver.deviceStatus.StartsWith("Ready"))
                {
                    RepairDriverButton.IsEnabled = false;
                }
                else
                {
                    RepairDriverButton.IsEnabled = true;
                }

            }
            catch (Exception ex)
            {
                this.HandleException(ex, "deviceListView_SelectionChanged exception:");
            }

        }

        private void deviceListView_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void RepairDriverButton_Click(object sender, RoutedEventArgs e)
        {
            if (selectedDriverObject != null)
            {
                MessageBox.Show("Repair Driver Button: Device name = " + selectedDriverObject.deviceName);
            }
        }

        private void DriverInfoButton_Click(object sender, RoutedEventArgs e)
        {
            if (selectedDriverObject != null)
            {
                MessageBox.Show("Driver Info Button: Device name = " + selectedDriverObject.deviceName);
            }

        }

        /// <summary>
        /// Always logs when a logger exists, and shows a message box only when msgBoxMessage is
        /// non-empty. An empty message means the failure is only logged.
        /// </summary>
        public void HandleException(Exception ex, string msgBoxMessage = "")
        {
            string exceptionMesage = "";
            string innerMsg = "";
            string stackTrace = "";
            // Captured here, so the trace shows this handler's call path, not the point where ex
            // was thrown.
            System.Diagnostics.StackTrace frame = new System.Diagnostics.StackTrace();
            if (frame != null)
            {
                if (frame != null)
                {
                    stackTrace = "Stack trace : " + frame.ToString();
                }
            }
            if (null != ex)
            {
                exceptionMesage = ex.Message;

                // Walks the whole inner chain with no separator, e.g. two levels give "Inner
                // exception : AInner exception : B".
                for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
                {
                    innerMsg += "Inner exception : ";
                    innerMsg += inner.Message;
                }
            }
            string emsg = "Exception encountered was: " + exceptionMesage + "\n" + innerMsg + "\n" + stackTrace;
            // _logger is null only if the constructor failed before assigning it. The message box
            // below still appears in that case.
            if (null != _logger)
            {
                _logger.LogMessage(emsg, LogLevel.Error);
            }
            if (null != msgBoxMessage && msgBoxMessage.Length > 0)
            {
                if (ex.Message.Length > 0)
                {
                    msgBoxMessage = msgBoxMessage + "\nSpecific error was: " + ex.Message;
                }
                MessageBox.Show(msgBoxMessage, "TelriRo Repair Window Exception Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }

        }


    }
}
