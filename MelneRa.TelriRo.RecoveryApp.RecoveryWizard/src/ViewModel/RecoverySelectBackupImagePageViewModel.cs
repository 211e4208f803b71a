using System;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformAPI.WinMachine;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;
using MelneRa.TelriRo.RecoveryApp.RecoveryLibrary;
using MelneRa.TelriRo.RecoveryApp.RecoveryWizard.Resources;
using MelneRa.TelriRo.RecoveryApp.Tasks;
using MelneRa.Logger;
using System.Diagnostics;
using MelneRa.TelriRo.RecoveryApp.PlatformAPI.Win32FileDialog;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.ViewModel
{
    /// <summary>
    /// Wizard page where the user browses to an TelriRo backup folder. It validates the folder by
    /// building an image store, then copies the backup's details into the shared Recovery object.
    /// </summary>
    public class RecoverySelectBackupImagePageViewModel : RecoveryWizardPageViewModelBase
    {
        #region Private Members
        private string _backupFolderPath = "";
        private System.Windows.Visibility _statusBorderVisibility = System.Windows.Visibility.Hidden;
        private string _statusMessageText = "";
        private string _pathTextBoxLabelText = "";
        private Recovery _recovery;
        private RecoveryWizardViewModel _parent;
        private VLLogger logger;
        /// <summary>
        /// Defaults to false, so Next and Finish stay disabled until a folder builds a valid image
        /// store. A later failed browse sets it back to false.
        /// </summary>
        private bool okToGoToNextPage;
        #endregion

        #region Constructors
        public RecoverySelectBackupImagePageViewModel(Recovery recovery, RecoveryWizardViewModel parentWizard)
            : base(recovery)
        {
            _recovery = recovery;
            _parent = parentWizard;
            logger = _recovery.logger;
        }
        #endregion

        #region Overrides of RecoveryWizardPage
        //------------------------------------------------------------
        /// <summary>Friendly name to display for this page</summary>
        //------------------------------------------------------------
        public override string DisplayName
        {
            get { return Strings.PageDisplayName_SelectBackupImage; }
        }

        //------------------------------------------------------------
        /// <summary>Returns the desired column location of this pageviewmodel</summary>
        //------------------------------------------------------------
        public override int Column
        {
            get { return 1; }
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
            // This page selects the backup, so it is not the boot order page.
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
        // These properties control the UI display on the page

        public string BackupFolderPath
        {
            get { return _backupFolderPath; }
            set
            {
                if (value == _backupFolderPath)
                {
                    return;
                }
                _backupFolderPath = value;
                OnPropertyChanged("BackupFolderPath");
            }
        }// -- end BackupFolderPath

        public Visibility StatusBorderVisibility
        {
            get { return _statusBorderVisibility; }
            set
            {
                if (_statusBorderVisibility == value)
                {
                    return;
                }
                _statusBorderVisibility = value;
                OnPropertyChanged("StatusBorderVisibility");
            }
        } // -- end StatusBorderVisibility

        public string StatusMessageText // Status Grid message text
        {
            get { return _statusMessageText; }
            set
            {
                if (value == _statusMessageText)
                {
                    return;
                }
                _statusMessageText = value;
                OnPropertyChanged("StatusMessageText");
            }
        }// -- end StatusMessageText location

        public string PathTextBoxLabelText // Path text box label text
        {
            get { return _pathTextBoxLabelText; }
            set
            {
                if (value == _pathTextBoxLabelText)
                {
                    return;
                }
                _pathTextBoxLabelText = value;
                OnPropertyChanged("PathTextBoxLabelText");
            }
        }// -- end PathTextBoxLabelText 

        #endregion

        //------------------------------------------------------------
        // Set text box methods
        //------------------------------------------------------------
        public void SetPathTextBox(string textStr)
        {
            // Writes the backing field directly, so the event is raised even when the value is
            // unchanged.
            _backupFolderPath = textStr;
            OnPropertyChanged("BackupFolderPath");
        }

        //------------------------------------------------------------
        // Get text box methods
        //------------------------------------------------------------
        public string GetPathTextBox()
        {
            return _backupFolderPath;
        }

        //------------------------------------------------------------
        // Set text box methods
        //------------------------------------------------------------
        public void SetPathTextBoxLabel(string textStr)
        {
            _pathTextBoxLabelText = textStr;
            OnPropertyChanged("PathTextBoxLabelText");
        }

        //------------------------------------------------------------
        /// <summary>Method backing the "Browse" button, allowing the user to select a folder containing image data to restore from.</summary>
        //------------------------------------------------------------
        public void OpenBackupFolderLocation(string backupFolderPath)
        {
            // Initialize the dialog label when we enter the method
            _pathTextBoxLabelText = "Browsing...";
            OnPropertyChanged("PathTextBoxLabelText");

            logger.LogMessage("UI: openLocation(): Opening file selection dialog to get image store folder name from user.", LogLevel.Development1);

            // Marker value the folder dialog returns when the user cancels. It must be compared
            // before the path is treated as a folder.
            const string OPERATION_CANCELLED = "<<UNKNOWN FOLDER>>";

            // Get handle to the main window to get the browse dialog active
            Window mainWindow = System.Windows.Application.Current.MainWindow;
            // The main window must already have a window handle. Before it is shown, FromVisual
            // returns null and the next line throws a NullReferenceException.
            HwndSource hwndSource = (HwndSource)HwndSource.FromVisual(mainWindow);
            System.IntPtr handle = hwndSource.Handle;

            // Browse folder tree to let the user select the backup folder
            string backupFolderName = FileDialogAPI.GetTelriRoFolderNameFromUser("Navigate to the TelriRo backup folder",
                                    "Browse into the TelriRo folder where your backup is stored. For network shares, type \\\\servername\\foldername into the field above.", backupFolderPath, handle);

            // Log what we got (folder name selected or cancel message). 
            logger.LogMessage("UI: openLocation(): Returned from folder dialog box. Image store folder name selected by user was: {0}", backupFolderName, LogLevel.Development1);

            // Clears the previous path first, so every outcome except a successful build or a
            // cancel leaves the path empty.
            _backupFolderPath = "";
            if (backupFolderName != null && backupFolderName.Length > 0 && 
                backupFolderName != OPERATION_CANCELLED)
            {
                // Found image folder path, store for later use
                okToGoToNextPage = false;
                _backupFolderPath = backupFolderName;
                OnPropertyChanged("BackupFolderPath");

                // User selected a valid path! Create an image store, verify it, and move on!
                PlatformAPI.WinMachine.PlatformAPI api = new PlatformAPI.WinMachine.PlatformAPI();
                bool firstTimeThroughWhile = true;
                System.IO.DirectoryInfo d = new DirectoryInfo(backupFolderName);
                // Never assigned a value, so every message below uses backupFolderName.
                String networkPath = "";
                // The flag is cleared at the end of the body, so this loop runs exactly once. It
                // only provides a single-pass scope for the catch blocks.
                while (firstTimeThroughWhile == true)
                {
                    try
                    {
                        // Throws NoBackupImageException or an TelriRoException when the folder
                        // is not a usable backup. The more specific catches must stay ahead of the
                        // general ones.
                        var imageStore = api.BuildImageStore(backupFolderName);
                        ///
                        /// Set dialog label to display folder path info if we succeeded in building a valid image store
                        _pathTextBoxLabelText = "Selected folder containing the TelriRo backup data to restore:";

                        OnPropertyChanged("PathTextBoxLabelText");
                        // Stored on Recovery itself rather than per instance. The cancel branch
                        // reads it back to restore the last good path.
                        Recovery.WimFileTopLevelPath = backupFolderName;


                        //
                        // Log image folder details
                        //
                        IImageVolume volume = (imageStore != null && imageStore.Profiles != null && imageStore.Profiles.Count > 0 && imageStore.Profiles[0].ProtectedMachines != null
                                               && imageStore.Profiles[0].ProtectedMachines.Count > 0 && imageStore.Profiles[0].ProtectedMachines[0].Volumes != null
                                               && imageStore.Profiles[0].ProtectedMachines[0].Volumes.Count > 0) ? imageStore.Profiles[0].ProtectedMachines[0].Volumes[0] : null;
                        if (volume != null)
                        {
                            logger.LogInfoMessage("---------------------------------------------------------------------");

                            // Get the Login Name if possible
                            if (volume.ProtectedMachine != null && volume.ProtectedMachine.Login != null && volume.ProtectedMachine.Login.Length > 0)
                            {
                                _recovery.LoginNameForBackup = volume.ProtectedMachine.Login;
                                // format for display
                                _recovery.LoginNameForBackup = _recovery.LoginNameForBackup.ToUpper();
                                string msg = "   Backup Login Name: " + _recovery.LoginNameForBackup;
                                logger.LogInfoMessage(msg);
                            }
                            else { logger.LogInfoMessage("   Backup Login Name: not available"); }

                            // Get the Backup Set Name if possible
                            if (volume.ProtectedMachine != null && volume.ProtectedMachine.ImageProfile.Name != null && volume.ProtectedMachine.ImageProfile.Name.Length > 0)
                            {
                                _recovery.BackupSetNameForBackup = volume.ProtectedMachine.ImageProfile.Name;
                                string msg = "   Backup Set Name: " + _recovery.BackupSetNameForBackup;
                                logger.LogInfoMessage(msg);
                            }
                            else { logger.LogInfoMessage("   Backup Set Name: not available"); }

                            // Get the Backup Set ID if possible
                            ulong backupSetID = volume.ProtectedMachine.BackupSetId;
                            string asString = System.Convert.ToString(backupSetID);
                            if (asString != null && asString.Length > 0)
                            {
                                _recovery.BackupSetIDForBackup = asString;
                                string msg = "   Backup Set ID: " + _recovery.BackupSetIDForBackup;
                                logger.LogInfoMessage(msg);
                            }
                            else { logger.LogInfoMessage("   Backup Set ID: not available"); }

                            // Get the Vault name if possible
                            if (volume.ProtectedMachine != null && volume.ProtectedMachine.Vault != null && volume.ProtectedMachine.Vault.Length > 0)
                            {
                                _recovery.VaultNameForBackup = volume.ProtectedMachine.Vault;
                                string msg = "   Backup Vault Name: " + _recovery.VaultNameForBackup;
                                logger.LogInfoMessage(msg);
                            }
                            else { logger.LogInfoMessage("   Backup Vault Name: not available"); }

                            // Get the ProtectedMachine Name if possible
                            if (volume.ProtectedMachine.Name != null && volume.ProtectedMachine.Name.Length > 0)
                            {
                                _recovery.ProtectedMachineNameForBackup = volume.ProtectedMachine.Name;
                                string msg = "   Protected Machine Name: " + _recovery.ProtectedMachineNameForBackup;
                                logger.LogInfoMessage(msg);
                            }
                            else { logger.LogInfoMessage("   Protected Machine Name: not available"); }

                            logger.LogInfoMessage("---------------------------------------------------------------------");
                        }// -- end log image folder details


                        // Set only after the image store builds and the details are read. Any
                        // exception above leaves it unchanged.
                        okToGoToNextPage = true;
                    }
                    catch (UnexpectedExceptionCaughtException ex)
                    {
                        _statusMessageText = "An error occurred while trying to navigate to TelriRo Backup folder " + backupFolderName;
                        string msg = "UI: OpenBackupFolderLocation(): Unexpected Exception Error caught while trying to navigate to TelriRo Backup folder " + backupFolderName;
                        logger.LogMessage(msg, LogLevel.Error);

                        // Get the exception details and log them
                        string exMessage = "";
                        string exceptionMessage = "";
                        string stackTrace = "";

                        // get the current stack trace 
                        System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace();
                        if (st != null)
                        {
                            stackTrace = "Stack trace : " + st.ToString();
                        }
                        if (ex != null)
                        {
                            // Get the error message text
                            exMessage = ex.Message;

                            if (ex.InnerException != null)
                            {
                                exceptionMessage = "InnerException : ";
                                exceptionMessage += ex.InnerException.Message;
                            }
                        }

                        // Create string message to log
                        msg = "UI: OpenBackupFolderLocation(): UnexpectedExceptionCaughtException message: " + exMessage + " " + exceptionMessage + " " + stackTrace;
                        logger.LogMessage(msg, LogLevel.Error);
                        Console.WriteLine(msg);
                        bool setStatusMsgForError = false;

                        // Check if it's an inner exception, and if it matches our message of don't have permission to the selected folder
                        if (ex != null && ex.InnerException != null)
                        {
                            string innerExMessage = ex.InnerException.Message;
                            // Set up a specific message for the user if this is our 'we don't have permission to this folder' issue
                            if (innerExMessage != null && innerExMessage.StartsWith("Access to the path") && innerExMessage.EndsWith("is denied."))
                            {
                                _statusMessageText = "Access to ";
                                if (networkPath == "")
                                {
                                    _statusMessageText += backupFolderName;
                                }
                                else
                                {
                                    _statusMessageText += networkPath;
                                }
                                _statusMessageText += " was denied. Unable to access the backup file.";
                                setStatusMsgForError = true;
                            }
                        }
                   
                        // Set up a generic format for this general exception error category if not previously set
                        if (setStatusMsgForError == false)
                        {
                            _statusMessageText = "An error occurred while trying to access folder ";
                            if (networkPath == "")
                            {
                                _statusMessageText += backupFolderName;
                            }
                            else
                            {
                                _statusMessageText += networkPath;
                            }
                        }
                        OnPropertyChanged("StatusMessageText"); 
                        _statusBorderVisibility = System.Windows.Visibility.Visible;
                        OnPropertyChanged("StatusBorderVisibility");
                        _pathTextBoxLabelText = "";
                        OnPropertyChanged("PathTextBoxLabelText");
                        _backupFolderPath = "";
                        OnPropertyChanged("BackupFolderPath");
                    }
                    catch (NoBackupImageException)
                    {
                        string msg = "UI: OpenBackupFolderLocation(): NoBackupImageException Exception - folder: " + d.FullName;
                        logger.LogMessage(msg, LogLevel.Development1);
                        _statusMessageText = backupFolderName +" is not a valid TelriRo Image file location!";
                        OnPropertyChanged("StatusMessageText");
                        _statusBorderVisibility = System.Windows.Visibility.Visible;
                        OnPropertyChanged("StatusBorderVisibility");
                        _pathTextBoxLabelText = "";
                        OnPropertyChanged("PathTextBoxLabelText");
                        _backupFolderPath = "";
                        OnPropertyChanged("BackupFolderPath");
                    }
                    catch (TelriRoException)
                    {
                        string msg = "UI: OpenBackupFolderLocation(): TelriRoException Exception - folder: " + d.FullName;
                        logger.LogMessage(msg, LogLevel.Development1);
                        _statusMessageText = backupFolderName +" does not contain the necessary TelriRo backup files to perform a recovery.";
                        OnPropertyChanged("StatusMessageText");
                        _statusBorderVisibility = System.Windows.Visibility.Visible;
                        OnPropertyChanged("StatusBorderVisibility");
                        _pathTextBoxLabelText = "";
                        OnPropertyChanged("PathTextBoxLabelText");
                        _backupFolderPath = "";
                        OnPropertyChanged("BackupFolderPath");
                    }
                    catch (Exception e)
                    {
                        string msg = "UI: OpenBackupFolderLocation(): Exception Error - navigate folder = " + d.FullName;
                        logger.LogMessage(msg, LogLevel.Development1);
                        _statusMessageText = "An Error occurred while trying to open the selected TelriRo backup data file at " + backupFolderName;
                        OnPropertyChanged("StatusMessageText");
                        _statusBorderVisibility = System.Windows.Visibility.Visible;
                        OnPropertyChanged("StatusBorderVisibility");
                        _pathTextBoxLabelText = "";
                        OnPropertyChanged("PathTextBoxLabelText");
                        _backupFolderPath = "";
                        OnPropertyChanged("BackupFolderPath");

                        // Get the exception details and log them
                        string exMessage = "";
                        string exceptionMessage = "";
                        string stackTrace = "";

                        // get the current stack trace 
                        System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace();
                        if (st != null)
                        {
                            stackTrace = "Stack trace : " + st.ToString();
                        }
                        if (e != null)
                        {
                            // Get the error message text
                            exMessage = e.Message;

                            if (e.InnerException != null)
                            {
                                exceptionMessage = "InnerException : ";
                                exceptionMessage += e.InnerException.Message;
                            }
                        }

                        // Create string message to log
                        msg = "UI: OpenBackupFolderLocation(): Exception error message: " + exMessage + " " + exceptionMessage + " " + stackTrace;
                        logger.LogMessage(msg, LogLevel.Error);
                        Console.WriteLine(msg);
                    }
                    firstTimeThroughWhile = false;
                } // End of while loop
            }
            else
            {
                // After the first branch fails, a non-empty name here can only be the cancel
                // marker.
                if (backupFolderName != null && backupFolderName.Length > 0 && backupFolderName == OPERATION_CANCELLED)
                {
                    // User cancelled, put the original path name back and return 
                    if (Recovery.WimFileTopLevelPath == null || Recovery.WimFileTopLevelPath == "")
                    {
                        _pathTextBoxLabelText = "";
                    }
                    else
                    {
                        _pathTextBoxLabelText = "Selected folder containing the TelriRo backup data to restore:";
                        _backupFolderPath = Recovery.WimFileTopLevelPath;
                        OnPropertyChanged("BackupFolderPath");
                    }
                    OnPropertyChanged("PathTextBoxLabelText");
                    return;
                }
                else  if (backupFolderName != null)
                {
                    // Empty value, couldn't find TelriRo folder
                    okToGoToNextPage = false;
                    _statusMessageText = backupFolderName + "does not contain the necessary TelriRo backup files to perform a recovery.";
                    OnPropertyChanged("StatusMessageText");
                    _statusBorderVisibility = System.Windows.Visibility.Visible;
                    OnPropertyChanged("StatusBorderVisibility");
                    _pathTextBoxLabelText = "";
                    OnPropertyChanged("PathTextBoxLabelText");
                    _backupFolderPath = "";
                    OnPropertyChanged("BackupFolderPath");
                }
                else
                {
                    // Error getting value from folder browser dialog
                    okToGoToNextPage = false;
                    _statusMessageText = "There was an error getting the selected folder containing the TelriRo backup files.";
                    OnPropertyChanged("StatusMessageText");
                    _statusBorderVisibility = System.Windows.Visibility.Visible;
                    OnPropertyChanged("StatusBorderVisibility");
                    _pathTextBoxLabelText = "";
                    OnPropertyChanged("PathTextBoxLabelText");
                    _backupFolderPath = "";
                    OnPropertyChanged("BackupFolderPath");
                }
            }
        }// -- end OpenBackupFolderLocation
        
        //------------------------------------------------------------
        // Hide Status Grid
        //------------------------------------------------------------
        public void HideStatusGrid()
        {
            _statusBorderVisibility = System.Windows.Visibility.Hidden;
            OnPropertyChanged("StatusBorderVisibility");
        }// -- end HideStatusGrid

    }// -- end class RecoverySelectBackupImagePageViewModel : RecoveryWizardPageViewModelBase

}// -- end Namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.ViewModel
