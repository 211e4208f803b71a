/*
 * Backs the repair page of the recovery wizard: it builds a list of operating system entries and a
 * grid of device rows, and turns the selected OS's two HAL strings into the check mark, cross,
 * labels and repair button state that the view binds to. GetAvailableOSsInfo fills a private OS
 * list and the caller's name list in step, and GetOSData later reads that private list by index,
 * so it has to run first. GetOSData only turns on the image and label of the branch it takes, so
 * ClearRepairPageOSAndHALData, which hides all four, should run before a different OS is shown.
 * Each data method catches its own exceptions and passes them to HandleException, which logs them
 * and shows a message box, then returns null or nothing. The page never blocks forward navigation,
 * because its flag for moving on starts true and is not changed here.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using MelneRa.TelriRo.RecoveryApp.RecoveryLibrary;
using MelneRa.TelriRo.RecoveryApp.RecoveryWizard.Resources;
using MelneRa.Logger;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.ViewModel
{
    public class RecoveryRepairPageViewModel : RecoveryWizardPageViewModelBase
    {
        #region Private Members
        private Recovery _recovery;
        private RecoveryWizardViewModel _parent;
        /// <summary>
        /// Taken from the recovery object at construction; HandleException checks it for null
        /// before logging, so a recovery without a logger still gets the message box.
        /// </summary>
        private VLLogger logger;
        /// <summary>
        /// Holds the full OS entries in the order GetAvailableOSsInfo adds them; GetOSData indexes
        /// into this list, not into the bound RepairViewDataOSs collection.
        /// </summary>
        private List<RepairViewModelOSs> RepairViewDataOSsList;
        /// <summary>
        /// Backing fields for the selected OS's text; GetOSData writes the last four directly and
        /// raises their notifications itself, while _OSName changes only through the OSName
        /// property.
        /// </summary>
        private string _OSName;
        private string _OSPlatformName;
        private string _hardwarePlatform;
        private string _OSHAL;
        private string _requiredHAL;
        /// <summary>
        /// All four visibility fields start Hidden, so no check mark, cross or label shows until
        /// GetOSData picks a branch.
        /// </summary>
        private Visibility _greenCheckImageVisibility = Visibility.Hidden;
        private Visibility _redXImageVisibility = Visibility.Hidden;
        private Visibility _HALIsCompatibleLabelVisibility = Visibility.Hidden;
        private Visibility _HALIsNotCompatibleLabelVisibility = Visibility.Hidden;
        /// <summary>
        /// Defaults to false, so the repair button stays disabled until GetOSData finds the two HAL
        /// strings differ.
        /// </summary>
        private bool _repairHALButtonIsEnabled;
        /// <summary>
        /// Starts true and nothing in this class sets it false, so IsValid and
        /// CanMoveToNextPageProceed always allow moving on from this page.
        /// </summary>
        private bool okToGoToNextPage = true;
        #endregion
        #region public members
        public ObservableCollection<RepairViewModelOSs> RepairViewDataOSs { get; set; }
        /// <summary>
        /// Rows for the device grid; GetAvailableDriverInfo appends to it, and because the
        /// collection is observable each Add is reported to the bound view.
        /// </summary>
        public ObservableCollection<RepairViewModelDevices> RepairViewDataDevices { get; set; }
        #endregion
        #region Constructors
        /// <summary>
        /// The recovery argument must not be null, since its logger is read at once; the
        /// collections are created here, so the view can bind to them before any data is loaded.
        /// </summary>
        public RecoveryRepairPageViewModel(Recovery recovery, RecoveryWizardViewModel parentWizard)
            : base(recovery)
        {
            _recovery = recovery;
            _parent = parentWizard;
            logger = _recovery.logger;
            RepairViewDataOSsList = new List<RepairViewModelOSs>();
            RepairViewDataOSs = new ObservableCollection<RepairViewModelOSs>();
            RepairViewDataDevices = new ObservableCollection<RepairViewModelDevices>();
        }
        #endregion

        #region Overrides of RecoveryWizardPage
        //------------------------------------------------------------
        /// <summary>Friendly name to display for this page</summary>
        //------------------------------------------------------------
        public override string DisplayName
        {
            get { return Strings.PageDisplayName_Repair; }
        }

        //------------------------------------------------------------
        /// <summary>Returns the desired column location of this pageviewmodel</summary>
        //------------------------------------------------------------
        public override int Column
        {
            // Position of this page among the wizard's columns; the backup image selection page
            // uses 1.
            get { return 4; }
        }

        //------------------------------------------------------------
        /// <summary>Determines if this page is a valid page on which to finish.</summary>
        //------------------------------------------------------------
        internal override bool IsValid()
        {
            if (okToGoToNextPage == true)
            {
                return true;
            }
            return false;
        }

        //------------------------------------------------------------
        /// <summary>Determines whether or not we can move back from this page.</summary>
        //------------------------------------------------------------
        internal override bool CanMoveToPreviousPage()
        {
            return true;
        }

        //------------------------------------------------------------
        /// <summary>Determines whether or not we this is a page to which the "Start" button can take you.</summary>
        //------------------------------------------------------------
        internal override bool CanMoveToStartPage()
        {
            return true;
        }

        //------------------------------------------------------------
        /// <summary>Determines whether or not we can move forward from this page.</summary>
        //------------------------------------------------------------
        internal override bool CanMoveToNextPageProceed()
        {
            if (okToGoToNextPage == true)
            {
                return true;
            }
            return false;
        }

        //------------------------------------------------------------
        /// <summary>Determines whether or not we should display the "Commit" button.</summary>
        //------------------------------------------------------------
        internal override bool ShowCommitButton()
        {
            return false;
        }

        //------------------------------------------------------------
        /// <summary>Returns whether or not we're on the "Boot Order" page from the process.</summary>
        //------------------------------------------------------------
        internal override bool IsBootOrderPage()
        {
            return false;
        }

        //------------------------------------------------------------
        /// <summary>Returns whether or not we're on the "Select Restore Partitions" page from the process.</summary>
        //------------------------------------------------------------
        internal override bool IsWimMapPage()
        {
            return false;
        }

        //------------------------------------------------------------
        // Returns whether or not to move to the start page in the process.
        //------------------------------------------------------------
        internal override bool DoMoveToStartPage()
        {
            return false;
        }
        #endregion

        #region Public Properties
        //------------------------------------------------------------
        /// <summary>Returns the OSName</summary>
        //------------------------------------------------------------
        public string OSName
        {
            // These five text properties read and write their fields with no change notification,
            // so a bound view does not see a value assigned here; GetOSData sets the fields and
            // raises the notifications itself.
            get
            {
                return _OSName;
            }
            set
            {
                _OSName = value;
            }
        }

        //------------------------------------------------------------
        /// <summary>Returns the OSPlatformName</summary>
        //------------------------------------------------------------
        public string OSPlatformName
        {
            get
            {
                return _OSPlatformName;
            }
            set
            {
                _OSPlatformName = value;
            }
        }

        //------------------------------------------------------------
        /// <summary>Returns the hardwarePlatform</summary>
        //------------------------------------------------------------
        public string hardwarePlatform
        {
            get
            {
                return _hardwarePlatform;
            }
            set
            {
                _hardwarePlatform = value;
            }
        }

        //------------------------------------------------------------
        /// <summary>Returns the OSHAL</summary>
        //------------------------------------------------------------
        public string OSHAL
        {
            get
            {
                return _OSHAL;
            }
            set
            {
                _OSHAL = value;
            }
        }

        //------------------------------------------------------------
        /// <summary>Returns the requiredHAL</summary>
        //------------------------------------------------------------
        public string requiredHAL
        {
            get
            {
                return _requiredHAL;
            }
            set
            {
                _requiredHAL = value;
            }
        }

        //------------------------------------------------------------
        /// <summary>Returns the property greenCheckImageVisibility</summary>
        //------------------------------------------------------------
        public Visibility greenCheckImageVisibility
        {
            get
            {
                // Any value other than Visible, Collapsed included, reads back as Hidden; the
                // three visibility properties below use the same mapping.
                if (_greenCheckImageVisibility == Visibility.Visible)
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
            set
            {
                // The setter stores the value but raises no notification, so the view only updates
                // through GetOSData or ClearRepairPageOSAndHALData, which write the field and
                // notify.
                if (_greenCheckImageVisibility != value)
                {
                    _greenCheckImageVisibility = value;
                }
            }
        }

        //------------------------------------------------------------
        /// <summary>Returns the property redXImageVisibility</summary>
        //------------------------------------------------------------
        public Visibility redXImageVisibility
        {
            get
            {
                if (_redXImageVisibility == Visibility.Visible)
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
            set
            {
                if (_redXImageVisibility != value)
                {
                    _redXImageVisibility = value;
                }
            }
        }

        //------------------------------------------------------------
        /// <summary>Returns the property HALIsCompatibleLabelVisibility</summary>
        //------------------------------------------------------------
        public Visibility HALIsCompatibleLabelVisibility
        {
            get
            {
                if (_HALIsCompatibleLabelVisibility == Visibility.Visible)
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
            set
            {
                if (_HALIsCompatibleLabelVisibility != value)
                {
                    _HALIsCompatibleLabelVisibility = value;
                }
            }
        }

        //------------------------------------------------------------
        /// <summary>Returns the property HALIsNotCompatibleLabelVisibility</summary>
        //------------------------------------------------------------
        public Visibility HALIsNotCompatibleLabelVisibility
        {
            get
            {
                if (_HALIsNotCompatibleLabelVisibility == Visibility.Visible)
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
            set
            {
                if (_HALIsNotCompatibleLabelVisibility != value)
                {
                    _HALIsNotCompatibleLabelVisibility = value;
                }
            }
        }

        //------------------------------------------------------------
        /// <summary>Returns the repairHALButtonIsEnabled</summary>
        //------------------------------------------------------------
        public bool repairHALButtonIsEnabled
        {
            get
            {
                return _repairHALButtonIsEnabled;
            }
            set
            {
                // As with the visibility setters, assigning here raises no notification; GetOSData
                // writes the field and notifies.
                if (value != _repairHALButtonIsEnabled)
                {
                    _repairHALButtonIsEnabled = value;
                }
            }
        }
        #endregion

        //------------------------------------------------------------
        //  Method to collect info about the recovery machine OSes available
        //------------------------------------------------------------
        public RepairViewModelOSs GetAvailableOSsInfo(List<string> recoveryMachineOSs)
        {
            // Appends two fixed entries to RepairViewDataOSsList and their names to
            // recoveryMachineOSs in the same order, so when both lists start empty a position in
            // the caller's list is the index GetOSData expects: 0 for Windows 7, 1 for Windows 8.
            // Each call appends again, so a second call leaves four entries. If recoveryMachineOSs
            // is null, the first entry is already in the private list when its Add throws;
            // HandleException reports it and null is returned.
            try
            {
                RepairViewModelOSs repairViewModelOSsData = new RepairViewModelOSs();
                repairViewModelOSsData.OSName = "Windows 7";
                repairViewModelOSsData.OSPlatformName = "OS Platform Win 7";
                repairViewModelOSsData.hardwarePlatform = "Hardware Platform Win 7";
                repairViewModelOSsData.OSHAL = "OS HAL Win 7";
                repairViewModelOSsData.requiredHAL = "Required HAL Win 7";
                RepairViewDataOSsList.Add(repairViewModelOSsData);
                recoveryMachineOSs.Add(repairViewModelOSsData.OSName);

                RepairViewModelOSs repairViewModelOSsData2 = new RepairViewModelOSs();
                repairViewModelOSsData2.OSName = "Windows 8";
                repairViewModelOSsData2.OSPlatformName = "OS Platform Win 8";
                repairViewModelOSsData2.hardwarePlatform = "Hardware Platform Win 8";
                repairViewModelOSsData2.OSHAL = "HAL Win 8";
                // With OSHAL equal to requiredHAL this entry takes the compatible branch in
                // GetOSData, while the Windows 7 entry, whose two HAL strings differ, takes the
                // incompatible one.
                repairViewModelOSsData2.requiredHAL = "HAL Win 8";
                RepairViewDataOSsList.Add(repairViewModelOSsData2);
                recoveryMachineOSs.Add(repairViewModelOSsData2.OSName);
                // Only the first entry is returned; the second is reached through GetOSData(1).
                return repairViewModelOSsData;
            }
            catch (Exception e)
            {
                // Entries added before the failure stay in both lists.
                HandleException(e, "Exception error in GetAvailableOSsInfo() method.");
            }
            return null;
        }

        //------------------------------------------------------------
        //  Method to collect info about the recovery machine device drivers available to be displayed in data grid
        //------------------------------------------------------------

        public void GetAvailableDriverInfo()
        {
            try
            {
                // Appends three fixed device rows to the bound collection; nothing here clears it,
                // so a second call leaves six rows.
                RepairViewModelDevices repairViewModelDevicesData1 = new RepairViewModelDevices();
                repairViewModelDevicesData1.deviceSrcFilePath = @"C:\Temp";
                repairViewModelDevicesData1.deviceStatus = "Ready 1";
                repairViewModelDevicesData1.deviceManufacturer = "ACME 1234567890123456789012345678901234567890";
                repairViewModelDevicesData1.deviceName = "Widget 1";
                RepairViewDataDevices.Add(repairViewModelDevicesData1);

                RepairViewModelDevices repairViewModelDevicesData2 = new RepairViewModelDevices();
                repairViewModelDevicesData2.deviceSrcFilePath = @"C:\Temp";
                repairViewModelDevicesData2.deviceStatus = "Ready 2";
                repairViewModelDevicesData2.deviceManufacturer = "ACME 2";
                repairViewModelDevicesData2.deviceName = "Widget 2";
                RepairViewDataDevices.Add(repairViewModelDevicesData2);


                RepairViewModelDevices repairViewModelDevicesData3 = new RepairViewModelDevices();
                repairViewModelDevicesData3.deviceSrcFilePath = @"C:\Temp";
                repairViewModelDevicesData3.deviceStatus = "Not Ready 3";
                repairViewModelDevicesData3.deviceManufacturer = "ACME 3";
                repairViewModelDevicesData3.deviceName = "Widget 3";
                RepairViewDataDevices.Add(repairViewModelDevicesData3);
            }
            catch (Exception e)
            {
                // Rows added before a failure remain in the grid.
                HandleException(e, "Exception error in GetAvailableDriverInfo().");
            }
        }

        //------------------------------------------------------------
        /// <summary>This method gets the OS and HAL data for a given index</summary>
        /// <param name="selectedOSIndex">Zero based index of the required OS</param>
        //------------------------------------------------------------
        public RepairViewModelOSs GetOSData(int selectedOSIndex)
        {
            // A negative index passes the Count test below, the list indexer then throws
            // ArgumentOutOfRangeException, and the catch reports it and returns null; an index at
            // or past Count skips the block and returns null with no message.
            try
            {
                //If we have the requested data, get attributes and return the OS information
                if ((RepairViewDataOSsList != null) &&
                   (RepairViewDataOSsList.Count > selectedOSIndex))
                {
                    // The backing fields are written directly and the notifications raised by
                    // hand, because the property setters raise none; OSName is not updated here.
                    _OSPlatformName = RepairViewDataOSsList[selectedOSIndex].OSPlatformName;
                    _hardwarePlatform = RepairViewDataOSsList[selectedOSIndex].hardwarePlatform;
                    _OSHAL = RepairViewDataOSsList[selectedOSIndex].OSHAL;
                    _requiredHAL = RepairViewDataOSsList[selectedOSIndex].requiredHAL;

                    OnPropertyChanged("OSPlatformName");
                    OnPropertyChanged("hardwarePlatform");
                    OnPropertyChanged("OSHAL");
                    OnPropertyChanged("requiredHAL");
                    // Plain case-sensitive string equality. Example: index 1 compares "HAL Win 8"
                    // with "HAL Win 8" and shows the check mark with the button disabled; index 0
                    // compares "Required HAL Win 7" with "OS HAL Win 7" and shows the cross with
                    // the button enabled.
                    if (RepairViewDataOSsList[selectedOSIndex].requiredHAL == RepairViewDataOSsList[selectedOSIndex].OSHAL)
                    {
                        // Only this branch's image and label are turned on; the cross and its
                        // label keep whatever state an earlier call left, so
                        // ClearRepairPageOSAndHALData should run before switching OS.
                        _greenCheckImageVisibility = Visibility.Visible;
                        OnPropertyChanged("greenCheckImageVisibility");
                        _HALIsCompatibleLabelVisibility = Visibility.Visible;
                        OnPropertyChanged("HALIsCompatibleLabelVisibility");
                        _repairHALButtonIsEnabled = false;
                        OnPropertyChanged("repairHALButtonIsEnabled");
                    }
                    else
                    {
                        // Mirror of the compatible branch: the check mark and its label are left
                        // as they were, not hidden.
                        _redXImageVisibility = Visibility.Visible;
                        OnPropertyChanged("redXImageVisibility");
                        _HALIsNotCompatibleLabelVisibility = Visibility.Visible;
                        OnPropertyChanged("HALIsNotCompatibleLabelVisibility");
                        _repairHALButtonIsEnabled = true;
                        OnPropertyChanged("repairHALButtonIsEnabled");
                    }
                    // Returns the instance stored in the list, so changes the caller makes to its
                    // fields also change the stored entry.
                    return RepairViewDataOSsList[selectedOSIndex];
                }
            }
            catch (Exception e)
            {
                HandleException(e, "Exception error in GetHALData() method.");
            }
            return null;
        }

        //------------------------------------------------------------
        // This method will clear the page data (except the list of OSs).
        //------------------------------------------------------------
        public void ClearRepairPageOSAndHALData()
        {
            try
            {
                // The four text fields are emptied without a change notification, so bound text
                // keeps showing the old values until GetOSData next notifies;
                // repairHALButtonIsEnabled and OSName are left unchanged.
                _OSPlatformName = "";
                _hardwarePlatform = "";
                _OSHAL = "";
                _requiredHAL = "";
                // Hiding all four resets both branches, which GetOSData depends on, since it only
                // ever turns its own branch's items on.
                _redXImageVisibility = Visibility.Hidden;
                OnPropertyChanged("redXImageVisibility");
                _greenCheckImageVisibility = Visibility.Hidden;
                OnPropertyChanged("greenCheckImageVisibility");
                _HALIsNotCompatibleLabelVisibility = Visibility.Hidden;
                OnPropertyChanged("HALIsNotCompatibleLabelVisibility");
                _HALIsCompatibleLabelVisibility = Visibility.Hidden;
                OnPropertyChanged("HALIsCompatibleLabelVisibility");
            }
            catch (Exception e)
            {
                HandleException(e, "Exception error in ClearRepairPageOSAndHALData() method.");
            }
        }

        //------------------------------------------------------------
        //  HandleException  - A method to log and handle any errors
        //------------------------------------------------------------

        public void HandleException(Exception ex, string msgBoxMessage = "")
        {
            // Logs the exception at Error level and, when msgBoxMessage is non-empty, also shows a
            // modal error box; the default empty message logs only. Every caller in this class
            // passes a message, so each caught exception shows a box.
            string exMessage = "";
            string exInnerException = "";
            string stackTrace = "";

            // get the current stack trace 
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace();
            if (st != null)
            {
                // The trace is captured here, so it shows the path into HandleException (the
                // catching method and its callers), not the point where ex was thrown.
                stackTrace = "Stack trace : " + st.ToString();
            }
            if (ex != null)
            {
                // Get the error message text
                exMessage = ex.Message;

                // Get any inner exception messages
                Exception innerException = ex.InnerException;
                // Walks the whole inner chain with no separator between entries: ex wrapping A
                // wrapping B yields "Inner exception : " + A's message + "Inner exception : " +
                // B's message.
                while (innerException != null)
                {
                    exInnerException += "Inner exception : ";
                    exInnerException += innerException.Message;
                    innerException = innerException.InnerException;
                }
            }

            // Create string message to log
            string exceptionMessage = "Exception encountered was: " + exMessage + "\n" + exInnerException + "\n" + stackTrace;

            // Log the message
            if (logger != null)
            {
                // Skipped when the recovery object supplied no logger; the message box below still
                // appears.
                logger.LogMessage(exceptionMessage, LogLevel.Error);
            }

            // Display the message to caller if requested
            if (msgBoxMessage != null && msgBoxMessage.Length > 0)
            {
                // Add exception error text if necessary
                if (ex.Message.Length > 0)
                {
                    // The box shows the caller's text and then only the top-level message; inner
                    // messages and the stack trace go to the log alone.
                    msgBoxMessage = msgBoxMessage + "\nSpecific error was: " + ex.Message;
                }
                MessageBox.Show(msgBoxMessage, "TelriRo Repair Window Exception Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
