using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;
using System.Reflection;
using System.IO;
using System.Windows.Input;
using MelneRa.TelriRo.RecoveryApp.Tasks;
using MelneRa.Logger;
using MelneRa.TelriRo.RecoveryApp.PlatformAPI.WinMachine;
using System.Configuration;
using MelneRa.TelriRo.RecoveryApp.PlatformAPI.Win32FileDialog;
using System.Windows.Interop;
using System.Windows;
using LogFileClient;
using System.Threading;



namespace MelneRa.TelriRo.RecoveryApp.RecoveryLibrary
{
    /// <summary>
    /// Model for the recovery wizard. It holds the queued restore tasks in order for undo, the
    /// machine model and the image store, and at exit it sends the run's log off the machine. Only
    /// Machines, Wims and Feedback raise PropertyChanged.
    /// </summary>
    public class Recovery : INotifyPropertyChanged
    {
        public System.Windows.Media.Brush PlainSelectedbckgrnd;
        public System.Windows.Media.Brush RedSelectedbckgrnd;
        public System.Windows.Media.Brush GreenSelectedbckgrnd;
        public System.Windows.Media.Brush YellowSelectedbckgrnd;
        public System.Windows.Media.Brush PlainSelectedMappedbckgrnd;
        public System.Windows.Media.Brush RedSelectedMappedbckgrnd;
        public System.Windows.Media.Brush GreenSelectedMappedbckgrnd;
        public System.Windows.Media.Brush YellowSelectedMappedbckgrnd;
        public System.Windows.Media.Brush PlainMappedbckgrnd;
        public System.Windows.Media.Brush RedMappedbckgrnd;
        public System.Windows.Media.Brush GreenMappedbckgrnd;
        public System.Windows.Media.Brush YellowMappedbckgrnd;
        public System.Windows.Media.Brush Plainbckgrnd;
        public System.Windows.Media.Brush Redbckgrnd;
        public System.Windows.Media.Brush Greenbckgrnd;
        public System.Windows.Media.Brush Yellowbckgrnd;

        private VLLogger _logger;

        /// <summary>
        /// "--" is what is shown until a version value is assigned.
        /// </summary>
        private string _releaseMajor = "--";
        private string _releaseMinor = "--";
        private string _releaseRevision = "--";
        private string _buildNumber = "--";
        private int _numBootDevices;
        private bool _commitInProgress;
        private int _numerrors;
        private bool _showGetFolderDialog;
        private string _loginNameForBackup = "";
        private string _vaultNameForBackup = "";
        private string _backupSetIDForBackup = "";
        private string _backupSetNameForBackup = "";
        private string _protectedMachineNameForBackup = "";
        private string _wimFileTopLevelPath = "";

        private IImageStore _wims;
        private IMachine _machine;
        private readonly List<TaskItem> _taskList;
        private string _feedback;
  
        public Recovery(VLLogger logger)
        {
            _feedback = "";
            //Keep a pointer to this ojbect in itself, because it will be used later to
            //get access to the global Recovery model
            this.RecoveryInstance = this;
            _logger = logger;
            _taskList = new List<TaskItem>();
            _numerrors = 0;
            _showGetFolderDialog = true;
            _commitInProgress = false;
        }
        #region model
        public Recovery RecoveryInstance { get; set; }

        public VLLogger logger { get { return _logger; } }
        /// <summary>
        /// Get or set the release major number.
        /// </summary>
        public String ReleaseMajor { get { return _releaseMajor; } set { _releaseMajor = value; } }

        /// <summary>
        /// Get or set the release minor number.
        /// </summary>
        public String ReleaseMinor { get { return _releaseMinor; } set { _releaseMinor = value; } }

        /// <summary>
        /// Get or set the release revision number.
        /// </summary>
        public String ReleaseRevision { get { return _releaseRevision; } set { _releaseRevision = value; } }

        /// <summary>
        /// Get or set the build number.
        /// </summary>
        public String BuildNumber { get { return _buildNumber; } set { _buildNumber = value; } }

        /// <summary>
        /// Get or set the username that did the last backup.
        /// </summary>
        public String LoginNameForBackup { get { return _loginNameForBackup; } set { _loginNameForBackup = value; } }
        
        /// <summary>
        /// Get or set the vault name backup to.
        /// </summary>
        public String VaultNameForBackup { get { return _vaultNameForBackup; } set { _vaultNameForBackup = value; } }

        /// <summary>
        /// Get or set the backup set ID for the last backup.
        /// </summary>
        public String BackupSetIDForBackup { get { return _backupSetIDForBackup; } set { _backupSetIDForBackup = value; } }

        /// <summary>
        /// Get or set the machine name that was backed up.
        /// </summary>
        public String ProtectedMachineNameForBackup { get { return _protectedMachineNameForBackup; } set { _protectedMachineNameForBackup = value; } }

        /// <summary>
        /// Get or set the Backup Set Name that was backed up.
        /// </summary>
        public String BackupSetNameForBackup { get { return _backupSetNameForBackup; } set { _backupSetNameForBackup = value; } }

        public int NumErrors { get { return _numerrors; } set { _numerrors = value; } }

        public int NumBootDevices { get { return _numBootDevices; } set { _numBootDevices = value; } }

        public bool CommitInProgress { get { return _commitInProgress; } set { _commitInProgress = value; } }

        public bool ShowGetFolderDialog { get { return _showGetFolderDialog; } set { _showGetFolderDialog = value; } }

        public List<TaskItem> TaskList { get { return _taskList; } }

        public IMachine Machines
        {
            get
            {
                return _machine;
            }

            set
            {
                _machine = value;
                OnPropertyChanged("Machines");
            }
        }

        public IImageStore Wims
        {
            get
            {
                return _wims;
            }

            set
            {
                _wims = value;
                OnPropertyChanged("Wims");
            }
        }

        public string Feedback
        {
            get
            {
                return _feedback;
            }

            private set
            {
                // Only a real change raises PropertyChanged, so setting the same text again causes
                // no UI refresh.
                if (value == _feedback) // ignore noise
                    return;

                _feedback = value;
                OnPropertyChanged("Feedback");
            }
        }

        public string WimFileTopLevelPath { get { return _wimFileTopLevelPath; } set { _wimFileTopLevelPath = value; } }

        #endregion model

        #region behavior

        /// <summary>
        /// Tasks are appended in the order the user queues them, and UndoTask depends on that order
        /// because it always undoes the last one. The same task can be added more than once.
        /// </summary>
        public void AddTask(ITask itaskref, IMachine imachref, IImageVolume imageref,
            System.Windows.Controls.Border borderObj, VMTaskType tasktype)
        {
            //Separate out all the args into var's. cuz it makes things easier below
            //when we call  remove()
            TaskItem task = new TaskItem();

            task.Tasktype = tasktype;
            task.BorderObject = borderObj;
            task.TaskElement = itaskref;
            task.MachineElement = imachref;
            task.ImageVolumeElement = imageref;
            
            _taskList.Add(task);

        }  //end AddTask()

        /// <summary>
        /// Returns the Border of the task that was undone, so the caller can restore it. Returns
        /// null when the list is empty or the undo did not reach Deleted.
        /// </summary>
        public System.Windows.Controls.Border UndoTask()
        {
                        
            //Get the last task on the list, undo it.
            //if successful (State=Deleted),
            //remove it from the list
            //and return the boarder for it
			System.Windows.Controls.Border retval = null;
			
            
            if(_taskList != null && _taskList.Count > 0)
            {
				
				// Only the newest task can be undone. The entry leaves the list only when Undo
				// reports Deleted. Any other state keeps it there, and null is returned.
				TaskState stateResult = _taskList[_taskList.Count-1].TaskElement.Undo();
                if (stateResult == TaskState.Undone)
                {
                    retval = _taskList[_taskList.Count - 1].BorderObject;
                    
                    _taskList.Remove(_taskList[_taskList.Count - 1]);
				}
            }  //end if (_taskList != null
            
            return retval;
                        
        }//end UndoTask()    


        public void RemoveTask(ITask itemToRemove)
        {  
            int i = 0;
            bool foundIt = false;

            // Matching uses reference equality on TaskElement, and i ends up as the index of the
            // first match. If there is no match, foundIt stays false and nothing is undone or
            // removed.
            foreach(var item in _taskList)
            {
                if (item.TaskElement == itemToRemove)
                {
                    foundIt = true;
                    break;
                }
                else
                {
                    i++;
                }
            }
            
            if (_taskList != null && _taskList.Count > 0 && itemToRemove != null)
            {
                if (foundIt)
                {                    
                    // Undo is called on the argument itself. The entry is dropped only when the
                    // state comes back as Deleted, and otherwise it stays queued.
                    TaskState stateResult = itemToRemove.Undo();
                 
                    if (stateResult == TaskState.Undone)
                    {
                        _taskList.Remove(_taskList[i]);
                    } 
                }
            }  //end if the tasklist has something on it

        }  //end of RemoveTask() 


        public bool GetAllRecoveryElements()
        {
            bool getAllElementsSuccess = false;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                GetMachine();
                GetImageStore();
            }
            finally
            {
                // The finally clears the wait cursor even if a call throws. Mouse.OverrideCursor
                // must be set on the UI thread.
                Mouse.OverrideCursor = null;
            }
            return getAllElementsSuccess;
        }  //end GetAllRecoveryElements()

		public bool GetMachine()
		{
			bool getMachineSuccess = false;
			try
			{
				// The old model is dropped before the rebuild, so if BuildModel throws, Machines
				// is left null rather than stale. Writing the field directly raises no
				// PropertyChanged for Machines.
				if(_machine != null)
				{
					logger.LogMessage("----Rebuild---- RecoveryApp Clearing-out Platform API Machine object", LogLevel.DEBUG);
					_machine = null;
				}

				logger.LogMessage("----------RECOVERY UI CALLING BUILD MODEL----------  RecoveryApp Calling Platform API BuildModel from GetMachine()", LogLevel.DEBUG);

				//The Machine is built and retrieved by calling BuildModel()
				PlatformAPI.WinMachine.PlatformAPI PlatformAPIObj = new PlatformAPI.WinMachine.PlatformAPI();
				_machine = PlatformAPIObj.BuildModel();
				getMachineSuccess = true;

				logger.LogMessage("----------RECOVERY UI RETURNED FROM CALL TO BUILD MODEL----------  RecoveryApp Calling Platform API BuildModel", LogLevel.DEBUG);
			}
			catch (Exception ex)
			{
				string msg = "";
				string innerExMessage = "";
				string stackTrace = "";

				// This captures the stack at the catch site, not the stack stored in the
				// exception.
				System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace();
				if (st != null)
				{
					stackTrace = "Stack trace : " + st.ToString();
				}

				if (ex != null)
				{
					msg = ex.Message;
					// Walks the whole inner-exception chain, so nested causes from BuildModel are
					// all logged.
					for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
					{
						innerExMessage += " Inner exception : ";
						innerExMessage += inner.Message;
					}

				}

				string str = "An Exception error occurred in the BuildModel() method call in the GetMachine() function: " + msg + " " + innerExMessage + " " + stackTrace;

				if (logger != null)
				{
					logger.LogMessage(str, LogLevel.ERROR);
				}
				Console.WriteLine(str);
			}
			return getMachineSuccess;
		}  //end GetMachine()

		public bool GetImageStore()
        {
            bool getImageStoreSuccess = true;
            return getImageStoreSuccess;
        }  //end GetImageStore()

        /// <summary>
        /// Empties the profiles and then drops the store. Because the field is written directly, no
        /// PropertyChanged is raised for Wims.
        /// </summary>
        public void ClearWimImages()
        {
            if (_wims != null)
            {
                //Use this line for debug purposes only!!!
                logger.LogMessage("UI: ClearWimImages(): Clearing wim profiles", LogLevel.DEBUG);
                _wims.Profiles.Clear();
                _wims = null;
            }
            
        }  //end ClearWims()    


		/// <summary>
		/// Only empties the list and resets NumErrors. Undo is not called on any of the queued
		/// tasks.
		/// </summary>
		public void ClearTasks()
		{
			if(_taskList != null)
			{
				//Use this line for debug purposes only!!!
				logger.LogMessage("UI: ClearTasks(): Clearing task list", LogLevel.DEBUG);
				_taskList.Clear();
				NumErrors = 0;
			}
			
		}  //end ClearTasks()
		

        public bool GetDriverStore()
        {
            bool getDriverStoreSuccess = true;
            return getDriverStoreSuccess;
        }

        public void SaveLogFileSomewhere(AppExitRoute useCase)
        {
            System.Windows.Window recoveryMainWindow;
            Boolean validDir;
            string logFilenameToBeSaved = "";
            string logFilenameToBeSavedAs = "";
            string destFile;
            string whatWasGoingOn;
            Boolean storeOnRecoveryMachineECB;
            string currentdirfromGetCurrentDirectory = "";
            // Names shorter than this are replaced by the IPR__ default below. The timestamp part
            // MM-dd-yy_HH-mm-ss alone is 17 characters, so "IPR_" plus a timestamp gives 21, and a
            // one-character machine name plus "__" plus a timestamp gives exactly 20, which
            // passes.
            int minNumCharsInFilename = 20;    // Name will be: IPR_XX-XX-XX_XX-XX-XX.log
            storeOnRecoveryMachineECB = true;

            try
            {                
                logger.LogMessage("UI: Attempting to save the log file. The use case is {0}", useCase.ToString());
                string logFilenameWithoutExtension = "TelriRoRecovery";

                //Try to get the log file name from the configuration file.
                // It looks like the name in the .config file will ALWAYS be: "logfilename" 
                try
                {
                    // The AppSettings indexer returns null for a missing key, so the built-in name
                    // is kept in that case.
                    if (ConfigurationManager.AppSettings["logfilename"] != null)
                    {
                        logFilenameWithoutExtension = ConfigurationManager.AppSettings["logfilename"].ToString();
                    }
                    else
                    {
                        logger.LogMessage("UI: Error reading ConfigurationManager.AppSettings. Using {0} for log file name.", logFilenameWithoutExtension);
                    }
                }  // end try
                catch (ConfigurationErrorsException ex)
                {
                    logger.LogMessage("UI: Exception error (ConfigurationErrorsException) thrown by ConfigurationManager.AppSettings while trying to get config file. Fallback is to look for ImagPlusRecovery.log");
                    this.HandleException(ex, "");
                    logFilenameWithoutExtension = "TelriRoRecovery";
                }
                catch (Exception ex)
                {
                    logger.LogMessage("UI: Exception error thrown by ConfigurationManager.AppSettings while trying to get config file. Fallback is to look for ImagPlusRecovery.log");
                    this.HandleException(ex, "");
                    logFilenameWithoutExtension = "TelriRoRecovery";
                }   
                //-------------------------------------------------------------//

                //Try to get the log file location. It should be in the same folder as the exe.
                logger.LogMessage("UI: Get log file directory location.");
                bool isProblemOccurring = false;
                try
                {
                    // GetEntryAssembly() can return null when there is no managed entry point. The
                    // NullReferenceException is caught by the general catch, and the current
                    // directory is used instead.
                    currentdirfromGetCurrentDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                }
                catch (ArgumentException ex)
                {
                    logger.LogMessage("UI: Exception error (ArgumentException) thrown by GetDirectoryName() while trying to get location of log file.");
                    this.HandleException(ex, "");
                    isProblemOccurring = true;
                }
                catch (System.IO.PathTooLongException ex)
                {
                    logger.LogMessage("UI: Exception error (PathTooLongException) thrown by GetDirectoryName() while trying to get location of log file.");
                    this.HandleException(ex, "");
                    isProblemOccurring = true;
                }
                catch (Exception ex)
                {
                    logger.LogMessage("UI: Exception error thrown by GetDirectoryName() while trying to get location of log file.");
                    this.HandleException(ex, "");
                    isProblemOccurring = true;
                }

                //is GetDirectoryName() method was successful?
                if (isProblemOccurring == true || currentdirfromGetCurrentDirectory == null || currentdirfromGetCurrentDirectory.Length == 0)
                {
                    /* We tried to call GetDirectoryName() (just above) but failed to get a valid directory.
                     * Now we'll fall back to calling GetCurrentDirectory()
                     
                     */
                    bool isGetCurrentDirectoryProblemOccurring = true;
                    try
                    {
                        logger.LogMessage("UI: Try to get current directory by using GetCurrentDirectory()...");
                        // The fallback uses the process's current directory, which is not
                        // necessarily the folder that holds the executable.
                        currentdirfromGetCurrentDirectory = System.IO.Directory.GetCurrentDirectory();
                        isGetCurrentDirectoryProblemOccurring = false;
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        logger.LogMessage("UI: UnauthorizedAccessException exception error thrown by GetCurrentDirectory() while trying to get location of log file.");
                        this.HandleException(ex, "");
                    }
                    catch (NotSupportedException ex)
                    {
                        logger.LogMessage("UI: NotSupportedException exception error thrown by GetCurrentDirectory() while trying to get location of log file.");
                        this.HandleException(ex, "");
                    }
                    catch (Exception ex)
                    {
                        logger.LogMessage("UI: Exception error thrown by GetCurrentDirectory() while trying to get location of log file.");
                        this.HandleException(ex, "");
                    }

                    //did we fail to get one? 
                    if (isGetCurrentDirectoryProblemOccurring == true || currentdirfromGetCurrentDirectory == null || currentdirfromGetCurrentDirectory.Length == 0)
                    {
                        logger.LogMessage("UI: Error while trying to get location of log file. GetDirectoryName() method failed. Unable to save the log file. Returning.");
                        // Returning here, or at the missing-file check below, also skips the
                        // logger shutdown and rename at the end of the method, because those sit
                        // after the catch rather than in a finally.
                        return;
                    }
                    logger.LogMessage("UI: Got a directory back from GetCurrentDirectory(): {0}", currentdirfromGetCurrentDirectory);
                }

                //if we got to this point, we have a directory and possibly a log file name. Try looking for a log file in the directory
                string sourceFile = currentdirfromGetCurrentDirectory + "\\" + logFilenameWithoutExtension + ".log";
                // The expected log path is the directory found above plus the configured name and
                // ".log". If that file is missing, nothing is uploaded, copied or renamed.
                if (File.Exists(sourceFile))
                {
                    logger.LogMessage("UI: Found log file at {0}", sourceFile);
                }
                else
                {
                    logger.LogMessage("UI: Error: Did not find log file at {0}. Unable to save log file. Returning.", sourceFile);
                    return;
                }

                //Generate the new name for the log file

                logger.LogMessage("UI: Create the new name for the log file before saving.");
                bool problemSettingTheLogName = true;
                
                //Use machine and vault columns in the UI.
                if (this.LoginNameForBackup != null && this.LoginNameForBackup != "" &&
                    this.ProtectedMachineNameForBackup != null && this.ProtectedMachineNameForBackup != "" &&
                    this.VaultNameForBackup != null && this.VaultNameForBackup != "")
                {
                    try
                    {
                        // The three names are joined into the format string itself, so a brace in
                        // any of them makes the format invalid. The FormatException is caught,
                        // problemSettingTheLogName stays true, and the IPR__ default is used
                        // instead.
                        logFilenameToBeSaved = string.Format(this.LoginNameForBackup + "__" + this.ProtectedMachineNameForBackup + "__" +
                                                            this.VaultNameForBackup + "__{0:MM-dd-yy_HH-mm-ss}", System.DateTime.Now);
                        problemSettingTheLogName = false;
                    }
                    // Catch an argument that was not valid.
                    catch (ArgumentNullException ex)
                    {
                        logger.LogMessage("UI: Exception error (ArgumentException) thrown by string.Format while trying to formulate name for saving log file.");
                        this.HandleException(ex, "");
                    }
                    // Catch a poorly formatted format string.
                    catch (FormatException ex)
                    {
                        logger.LogMessage("UI: Exception error (FormatException) thrown by string.Format while trying to formulate name for saving log file.");
                        this.HandleException(ex, "");
                    }
                    catch (Exception ex)
                    {
                        logger.LogMessage("UI: Exception error thrown by string.Format while trying to formulate name for saving log file.");
                        this.HandleException(ex, "");
                    }
                } //end if
                else
                {
                    //Backup column in the UI is empty, so just use the machine name    
                    string machineNameForLogFilename = "";
                    if (this.Machines != null && this.Machines.Name != null && this.Machines.Name.Length > 0)
                    {
                        machineNameForLogFilename = this.Machines.Name;
                    }
                    try
                    {
                        if (machineNameForLogFilename.Length > 0)
                        {
                            logFilenameToBeSaved = string.Format(machineNameForLogFilename + "__{0:MM-dd-yy_HH-mm-ss}", System.DateTime.Now);
                        }
                        else
                        {
                            logFilenameToBeSaved = string.Format("IPR_{0:MM-dd-yy_HH-mm-ss}", System.DateTime.Now);
                        }
                    }
                    // Catch an argument that was not valid.
                    catch (ArgumentNullException ex)
                    {
                        logger.LogMessage("UI: Exception error (ArgumentException) thrown by string.Format while trying to formulate name for saving log file (2).");
                        this.HandleException(ex, "");
                    }
                    // Catch a poorly formatted format string.
                    catch (FormatException ex)
                    {
                        logger.LogMessage("UI: Exception error (FormatException) thrown by string.Format while trying to formulate name for saving log file (2).");
                        this.HandleException(ex, "");
                    }
                    catch (Exception ex)
                    {
                        logger.LogMessage("UI: Exception error thrown by string.Format while trying to formulate name for saving log file (2).");
                        this.HandleException(ex, "");
                    }   
                } //end else




                //sanity check
                if (problemSettingTheLogName == true 
                    || logFilenameToBeSaved==null
                    || logFilenameToBeSaved == "" 
                    || logFilenameToBeSaved.Length < minNumCharsInFilename)
                {
                    logFilenameToBeSaved = string.Format("IPR__{0:MM-dd-yy_HH-mm-ss}", System.DateTime.Now);
                    logger.LogMessage("An error occurred while forming the new log file name. Default to: {0}.log", logFilenameToBeSaved);
                }

                // The extension is added only after the length check, so ".log" never counts
                // toward the 20-character minimum.
                logFilenameToBeSaved = logFilenameToBeSaved + ".log";
                logger.LogMessage("UI: The log file ({0}) will be renamed to {1} when saved to the destination folder.", sourceFile, logFilenameToBeSaved);
                //----------------------End of generating new log file name----------------------//




                //Send the log file to the log file server.
                Mouse.OverrideCursor = Cursors.Wait;
                // This line is written before the upload, so it is the last entry in the copy the
                // server receives.
                logger.LogMessage("UI: Attempting to send the log file to the log file server. If this is successful and you're reading the server file, this will be the last entry.");
                Thread.Sleep(250);
                LogFileClient.LogClient lc = new LogFileClient.LogClient();
                LogClient.LogFileError lfErr = LogClient.LogFileError.ERROR;
                string logFileErrMsg = "";

                Mouse.OverrideCursor = Cursors.Wait;
                // The log is uploaded under its new name. Only a Success result clears
                // storeOnRecoveryMachineECB, and both the copy to the recovered machine and the
                // folder prompt below run only while that flag is still true.
                lfErr = lc.UploadLogFile(sourceFile, logFilenameToBeSaved, out logFileErrMsg);
                logger.LogMessage(string.Format("UI: Send Log File to Server result is {0};  error msg = '{1}'", lfErr.ToString(), logFileErrMsg));
                Mouse.OverrideCursor = null;

                if (lfErr == LogClient.LogFileError.SUCCESS)
                {
                    storeOnRecoveryMachineECB = false;
                    logger.LogMessage("UI: Successfully sent the log file to the log file server.");
                }
                else
                {
                    logger.LogMessage("UI: Failed the attempt to send the log file to the log file server.");
                }
                Mouse.OverrideCursor = null;

                //If the user decided to NOT exit the recovery program (they opted to use the Save As btn instead)
                // then we don't want to do the file copy below, because the recovery isn't finishing below with Exit().
                if (useCase == AppExitRoute.Finished)
                {
                    //Since the log file was NOT able to be sent to the server, were we able to do a successfull recovery?
                    //  If so, then store it to the Recovery machine's IV-Client directory so it can get to the IT approval
                    //    site somehow and have it stored there permanently.
                    if (storeOnRecoveryMachineECB == true)
                    {
                        // This copy runs only when the app is exiting as Finished and the upload
                        // failed. On any other route the log is left where it is, apart from the
                        // folder prompt below.
                        logger.LogMessage("UI: Attempting to copy the log file to the Recovery machine...  (The recovery app completed successfully and the log file xfer to the server failed.)");

                        //If the Recovery app was able to get to a target machine, then store the log file
                        // to the ECBHeartbeat directory, so it can find its way back to the IT site.
                        //Additionally if the ECBHeartbeatTelriRoDir directory doesn't already exist, go ahead and create it.
                        string ecBHeartbeatDir = "\\ProgramData\\BackupClient\\Logs";
                        string ecBHeartbeatTelriRoDir = "\\TelriRoLogs";

                        //Get the ECBHeartbeat directories from the config file (they're configurable).
                        if (ConfigurationManager.AppSettings["ECBHeartbeatDir"] != null)
                        {
                            // Both configured values are appended straight after a drive letter
                            // and before "\\" plus the file name. Each must start with a backslash
                            // and have no trailing one, for example "C:" +
                            // "\ProgramData\BackupClient\Logs" + "\TelriRoLogs".
                            ecBHeartbeatDir = ConfigurationManager.AppSettings["ECBHeartbeatDir"].ToString();
                        }
                        if (ConfigurationManager.AppSettings["ECBHeartbeatTelriRoDir"] != null)
                        {
                            ecBHeartbeatTelriRoDir = ConfigurationManager.AppSettings["ECBHeartbeatTelriRoDir"].ToString();
                        }

                        //Find out what letter the Recovery machine boot drive is: C, D, E or F
                        string drvLetter = "";
                        // Drives C: to F: are probed in this order, and the first one that holds
                        // the logs folder wins. Any later drive that also holds it is never used,
                        // and no other letter is ever tried.
                        if (System.IO.Directory.Exists("C:" + ecBHeartbeatDir))
                        {
                            drvLetter = "C:";
                        }
                        else if (System.IO.Directory.Exists("D:" + ecBHeartbeatDir))
                        {
                            drvLetter = "D:";
                        }
                        else if (System.IO.Directory.Exists("E:" + ecBHeartbeatDir))
                        {
                            drvLetter = "E:";
                        }
                        else if (System.IO.Directory.Exists("F:" + ecBHeartbeatDir))
                        {
                            drvLetter = "F:";
                        }

                        //If boot drive is found and the ECBHeartbeatDir exists, then try to create the ECBHeartbeatTelriRoDir
                        // and copy the file there.
                        if (drvLetter.Length > 0)
                        {
                            if (!System.IO.Directory.Exists(drvLetter + ecBHeartbeatDir + ecBHeartbeatTelriRoDir))
                            {
                                // If CreateDirectory throws, control jumps to the outer catch.
                                // That skips the folder prompt as well, and goes straight to the
                                // logger shutdown and rename.
                                System.IO.Directory.CreateDirectory(drvLetter + ecBHeartbeatDir + ecBHeartbeatTelriRoDir);
                            }
                            sourceFile = currentdirfromGetCurrentDirectory + "\\" + logFilenameWithoutExtension + ".log";
                            destFile = drvLetter + ecBHeartbeatDir + ecBHeartbeatTelriRoDir + "\\" + logFilenameToBeSaved;
                            whatWasGoingOn = string.Format("UI: Copying the log file from {0} to the ECBHeartbeat directory at {1}", sourceFile, destFile);
                            logger.LogMessage(whatWasGoingOn);
                            // A successful copy here does not clear storeOnRecoveryMachineECB, so
                            // the user is still asked for a folder afterwards.
                            string CopyFileResult = this.CopyFile(sourceFile, destFile, "Saving log file to Recovery Machine");
                            if (CopyFileResult == "success")
                            {
                                logger.LogMessage("UI: Successfully copied the log file to the Recovery machine! Directory location: {0}", destFile);
                            }
                            else
                            {
                                logger.LogMessage("UI: Error: Unable to copy the log file to the Recovery machine. Target directory location: {0}", destFile);
                            }
                        } //end if boot device was found
                        else
                        {
                            logger.LogMessage("UI: Unable to copy the log file to the Recovery machine - the IV-Client directory ({0}) wasn't found.", ecBHeartbeatDir);
                        }
                    } //end if (storeOnRecoveryMachineECB == true)
                  }   //end if (useCase == AppExitRoute.Finished)



                //See if the user wants to save the log file some place for diagnostics.
                if (storeOnRecoveryMachineECB == true)
                {
                    // The prompt runs whenever the upload failed, on every exit route, including
                    // the Save As route.
                    logger.LogMessage("UI: Asking the user to save the log file...");
                    validDir = false;
                    while (validDir == false)
                    {
                        recoveryMainWindow = (null != System.Windows.Application.Current) ? System.Windows.Application.Current.MainWindow : null; //needed for the call, or you'll have a screen w/no title
                        HwndSource windowSource = (null != recoveryMainWindow) ? (HwndSource)PresentationSource.FromVisual(recoveryMainWindow) : null;
                        IntPtr windowHandle = (null != windowSource) ? windowSource.Handle : IntPtr.Zero;

                        //Open the Open Folder dialog
                        String userFolder = FileDialogAPI.GetFolderNameFromUser("Select Folder To Save Log File To",
                            "Browse to the folder where you want to store the log file. For network shares, type \\\\servername\\foldername into the field above.",
                            "", windowHandle);
                        // A null result leaves validDir false, so the loop opens the dialog again.
                        if (userFolder != null)
                        {
                            // This sentinel ends the loop with nothing saved. After that, only the
                            // shutdown and rename steps run.
                            if (userFolder == "<<UNKNOWN FOLDER>>")
                            {
                                logger.LogMessage("UI: The user has clicked the Cancel button in the folder dialog window and has chosen to exit without saving the log file.");
                                break;
                            }
                            else //folder dialog window returned valid data
                            {
                                // A folder of fewer than 3 characters, such as "C:", is rejected,
                                // and the dialog reopens because validDir is still false.
                                if (userFolder == null || userFolder.Length < 3)
                                {
                                    MessageBox.Show("An invalid folder was selected. Please select another folder.",
                                        "Save Log File", MessageBoxButton.OK, MessageBoxImage.Information);
                                }
                                else
                                {
                                    // The first two characters are taken as the drive. For a UNC
                                    // path such as \\server\share this gives "\\", which matches
                                    // no DriveInfo.Name, so GetSelectedDriveInfo returns null and
                                    // the folder is accepted.
                                    var selectedDriveVolumeLetter = userFolder.Substring(0, 2);
                                    // A trailing backslash is ensured so the file name can be
                                    // appended directly further on. For example, "D:\logs" becomes
                                    // "D:\logs\".
                                    if (userFolder.Substring(userFolder.Length - 1, 1) != "\\")
                                    {
                                        userFolder = userFolder + "\\";
                                    }
                                    if (selectedDriveVolumeLetter == "X:")  //If it's literally 'X:' then they want the RAM disk
                                    {
                                        var userResponse = MessageBox.Show("It appears the selected drive is the RAM disk. Are you sure you want to save the log file here? The file will be lost when the machine reboots.",
                                                  "Save Log File", MessageBoxButton.YesNo, MessageBoxImage.Information);
                                        if (userResponse == MessageBoxResult.No)
                                        {
                                            // This goes back to the top of the loop, so the folder
                                            // dialog is shown again.
                                            continue; //ask more questions
                                        }
                                        else
                                        {
                                            validDir = true;
                                        }
                                    }
                                    else //If it's not 'X:' then they want a different drive, so verify type
                                    {
                                        // DriveInfo.Name has the form "D:\", so the backslash is
                                        // needed for the match. The match is case-sensitive, so a
                                        // lower-case "d:" finds nothing and the folder is accepted
                                        // unchecked.
                                        selectedDriveVolumeLetter = selectedDriveVolumeLetter + "\\";  //Here, the '\' is added back and is needed for the next method

                                        //Returns the DriveInfo with the letter and type of drive (non-WMI)
                                        DriveInfo driveInfo = GetSelectedDriveInfo(selectedDriveVolumeLetter);
                                        if (driveInfo != null)
                                        {
                                            //Verify selected drive is a RAM disk. Tell the user about the drawbacks.
                                            if (driveInfo.DriveType == DriveType.Ram)
                                            {
                                                var selectedDriveTypeResponse = MessageBox.Show("It appears the selected drive is a RAM disk. Are you sure you want to save the log file here? The file will be lost when the machine reboots.",
                                                 "Save Log File", MessageBoxButton.YesNo, MessageBoxImage.Information);

                                                if (selectedDriveTypeResponse == MessageBoxResult.No)
                                                {
                                                    continue; //ask more questions
                                                }
                                                else
                                                {
                                                    validDir = true;
                                                }
                                            } //end if
                                            else if (driveInfo.DriveType == DriveType.CDRom)
                                            {
                                                //Verify selected drive is a CD/DVD.
                                                var selectedDriveTypeResponse = MessageBox.Show("It appears the selected drive is a CD ROM. Are you sure you want to save the log file here? If the media isn't writable the copy operation will fail.",
                                                                                "Save Log File", MessageBoxButton.YesNo, MessageBoxImage.Information);

                                                if (selectedDriveTypeResponse == MessageBoxResult.No)
                                                {
                                                    continue; //ask more questions
                                                }
                                                else
                                                {
                                                    validDir = true;
                                                }
                                            }
                                            else if (driveInfo.DriveType == DriveType.Network)
                                            {
                                                //Verify selected drive is a Network drive.
                                                validDir = true;
                                            }
                                            else
                                            {
                                                //Else, any other device is just fine.
                                                validDir = true;
                                            }
                                        } //end if
                                        else
                                        {
                                            //Drive info is null.
                                            validDir = true;
                                        }  //end else     
                                    }   //end else

                                    //if dir was checked and deemed valid...
                                    if (validDir)
                                    {
                                        sourceFile = currentdirfromGetCurrentDirectory + "\\" + logFilenameWithoutExtension + ".log";
                                        destFile = userFolder + logFilenameToBeSaved;
                                        whatWasGoingOn = "Saving log file to user selected device and folder";

                                        logger.LogMessage("UI: The CopyFile() method is now being called. If it was successful you won't see any more entries in the saved log file. Source file = {0}, destination file = {1}. whatWasIDoing = {2}", sourceFile, destFile, whatWasGoingOn);

                                        // On success validDir is already true, so the while loop
                                        // ends after the message box.
                                        string CopyFileResult = this.CopyFile(sourceFile, destFile, whatWasGoingOn);
                                        if (CopyFileResult == "success")
                                        {
                                            string msg = "The log file was successfully copied to " + destFile + "\nThe Recovery program will now close.";
                                            MessageBox.Show(msg, "TelriRo - Save Log File", MessageBoxButton.OK, MessageBoxImage.Information);
                                            logger.LogMessage("UI: The log file was successfully copied to the user selected folder: {0}", destFile);
                                        }
                                        else
                                        {
                                            string msg = "The Recvoery App was unable to save the log file to " + destFile + "\nDo you want to try to save the log file again?";
                                            MessageBoxResult mbr = MessageBox.Show(msg, "TelriRo - Save Log File", MessageBoxButton.YesNoCancel, MessageBoxImage.Information);
                                            if (mbr == MessageBoxResult.Yes) //if true then do nothing. We're going to try to locate the log file again.
                                            {
                                                logger.LogMessage("UI: The CopyFile() method returned an error. File destination was: {0}. The user has requested to try to save the log file again.", destFile);
                                                continue;
                                            }
                                            else
                                            {
                                                msg = "The log file was not saved. The Recovery program will now close.";
                                                MessageBox.Show(msg, "TelriRo - Save Log File", MessageBoxButton.OK, MessageBoxImage.Information);
                                                logger.LogMessage("UI: The CopyFile() method returned an error. File destination was: {0}. The user has declined to try to save the log file again. Exiting Recovery app.", destFile);
                                                break;
                                            }
                                        } //end else                                    
                                    }  //end if (validDir)
                                    else    //if it was invalid, somethigns' wrong
                                    {
                                        //I'm not sure why this code block should ever run.
                                        logger.LogMessage("UI: Unexpected condition in SaveLogFileSomewhere() method. validDir is set to false unexpectantly.");
                                    }   //end else  
                                }  //end if valid user entry after : 'if (userFolder != null'                                    
                            }   //end else       

                        } //end if (userFolder can be != null)

                    } //end while (validDir == false)

                } //end if (storeOnRecoveryMachineECB == true)

            } //end try
            catch (Exception ex)
            {
                // Only the message is logged. Execution then continues to the shutdown and rename
                // block below.
                String msg = ex.Message;
                Console.WriteLine(msg);
                msg = "UI: SaveLogFileSomewhere(): An Exception error occurred while attempting to save the log file. Exception: {0}";
                logger.LogMessage(msg, ex.Message);
            } //end catch

            
            //Rename the log filename to TelriRoRecovery_##-##-##.log for the next Recovery run.
            // It is possvible to wind up here if they decided not to save the log file.
            try
            {
                //Flush all the buffers and close the file stream.
                logger.LoggerShutdownLogger();

                //Then get the current date and time info to rename the file with
                DateTime time = DateTime.Now;
                // These values are not zero-padded. For example, 9:05:03 gives
                // "TelriRoRecovery_9-5-3.log".
                string hour = time.Hour.ToString();
                string min = time.Minute.ToString();
                string sec = time.Second.ToString();

                //now rename the log file for next time so there isn't a conflict
                string currentFilename = "TelriRoRecovery.log";
                string newFilename = "TelriRoRecovery_" + hour + "-" + min + "-" + sec + ".log";
                // The relative names resolve against the process's current directory. If the
                // target already exists, for example after two runs in the same second, File.Move
                // throws, the empty catch swallows it, and the file keeps its old name.
                File.Move(currentFilename, newFilename);
            }
            catch (Exception)
            {
            }

        }  //end SaveLogFileSomewhere()

        

        /// <summary>
        /// Returns the drive whose Name exactly equals volumeLetter, for example "D:\", or null if
        /// there is none.
        /// </summary>
        public DriveInfo GetSelectedDriveInfo(String volumeLetter)
        {
            DriveInfo[] allDrives = DriveInfo.GetDrives();            
            foreach (DriveInfo d in allDrives)
            {
                if (volumeLetter == d.Name)
                {
                    return d;
                } //end if (volumeLetter == d.Name)
            } //end foreach

            //Still here? Couldn't find it.
            return null;
        } //end GetSelectedDriveInfo()


        /// <summary>
        /// Includes every drive that GetDrives reports, including ones that are not ready. Reading
        /// properties such as size on those can throw.
        /// </summary>
        public List<DriveInfo> GetDrivesConnectedToComputer()
        {
            List<DriveInfo> driveMachine = new List<System.IO.DriveInfo>();
            driveMachine.Clear();
                        
            //Place all attached drives in a listing, 
            //not just detectable disks
            DriveInfo[] allDrives = DriveInfo.GetDrives();
            foreach (DriveInfo d in allDrives)
            {
                driveMachine.Add(d);
            }
                        
            return driveMachine;
        }  //end GetDrivesConnectedToComputer()


        /// <summary>
        /// Returns the literal string "success" or "failed", and callers compare against "success".
        /// File.Copy is called without overwrite, so an existing destination raises an IOException.
        /// Each known failure shows a modal message box before returning.
        /// </summary>
        private string CopyFile(string sourceFile, string destFile, string whatWasGoingOn)
        {
            string retval = "failed";
            try
            {
                Thread.Sleep(250);
                System.IO.File.Copy(sourceFile, destFile);
                retval = "success"; 
            } //end try
            catch (UnauthorizedAccessException ex)
            {
                // The read-only hint comes from the source file's attributes, not the
                // destination's.
                FileAttributes attributes = new System.IO.FileInfo(sourceFile).Attributes;

                string msg = "UnAuthorizedAccessException: Unable to access file " + sourceFile;
                if ((attributes & FileAttributes.ReadOnly) > 0)
                {
                    msg += "\nThe file is read-only.";
                }

                MessageBox.Show(msg,
                                "TelriRo - " + whatWasGoingOn, MessageBoxButton.OK, MessageBoxImage.Information);

                logger.LogMessage(msg + "Error occurred while: " + whatWasGoingOn);
            }
            catch (ArgumentException ex)
            {
                String msg = "There was an invalid argument used in the copy operation. The source argument was:\n'" +
                                sourceFile + "'\nThe destination argument was:\n'" + destFile + "'";
                MessageBox.Show(msg,
                                "TelriRo - " + whatWasGoingOn, MessageBoxButton.OK, MessageBoxImage.Information);
                logger.LogMessage(msg + "Error occurred while: " + whatWasGoingOn);
            }
            catch (System.IO.PathTooLongException ex)
            {
                String msg = "One of the paths used in the file copy was too long. The copy operation failed. The source argument was:\n'" +
                                sourceFile + "'\nThe destination argument was:\n'" + destFile + "'";
                MessageBox.Show(msg,
                               "TelriRo - " + whatWasGoingOn, MessageBoxButton.OK, MessageBoxImage.Information);
                logger.LogMessage(msg + "Error occurred while: " + whatWasGoingOn);

            }
            catch (System.IO.DirectoryNotFoundException ex)
            {
                // DirectoryNotFoundException, FileNotFoundException and PathTooLongException all
                // derive from IOException. They must stay above the IOException catch, or they
                // would never be reached.
                String msg = "One of the directories specified in the copy file command was not found. The copy operation failed. The source argument was:\n'" +
                                sourceFile + "'\nThe destination argument was:\n'" + destFile + "'";
                MessageBox.Show(msg,
                               "TelriRo - " + whatWasGoingOn, MessageBoxButton.OK, MessageBoxImage.Information);
                logger.LogMessage(msg + "Error occurred while: " + whatWasGoingOn);
            }
            catch (System.IO.FileNotFoundException ex)
            {
                String msg = "One of the files specified in the copy file command was not found. The copy operation failed. The source argument was:\n" +
                                sourceFile + "'\nThe destination argument was:\n'" + destFile + "'";
                MessageBox.Show(msg,
                               "TelriRo - " + whatWasGoingOn, MessageBoxButton.OK, MessageBoxImage.Information);
                logger.LogMessage(msg + "Error occurred while: " + whatWasGoingOn);
            }
            catch (System.IO.IOException ex)
            {
                String exceptionTypeName = ex.GetType().Name;
                String msg = "An IO error occurred or the destination file already exists. The copy operation failed. The source argument was:\n" +
                             sourceFile + "'\nThe destination argument was:\n'" + destFile + "'\nThe type name is " + exceptionTypeName;

                MessageBox.Show(msg,
                               "TelriRo - " + whatWasGoingOn, MessageBoxButton.OK, MessageBoxImage.Information);
                logger.LogMessage(msg + "Error occurred while: " + whatWasGoingOn);
            }
            catch (System.NotSupportedException ex)
            {
                String msg = "One of the arguments ued in the copy file command is invalid. The copy operation failed. The source argument was:\n'" +
                                sourceFile + "'\nThe destination argument was:\n'" + destFile + "'";

                MessageBox.Show(msg,
                               "TelriRo - " + whatWasGoingOn, MessageBoxButton.OK, MessageBoxImage.Information);
                logger.LogMessage(msg + "Error occurred while: " + whatWasGoingOn);
            }
            catch (Exception ex)
            {
                string msg = "An Exception Error occurred at: " + whatWasGoingOn + "; The copy operation failed. The source argument was:\n'" +
                sourceFile + "'\nThe destination argument was:\n'" + destFile + "'";
                this.HandleException(ex, msg);
            } //end catch

            return retval;
        }   //end CopyFile()

        /// <summary>
        /// Logs at ERROR level with the inner-exception chain and the current stack. A message box
        /// appears only when msgBoxMessage is non-empty, and every caller in SaveLogFileSomewhere
        /// passes "", so those calls only log. ex must be non-null whenever msgBoxMessage is
        /// non-empty, because ex.Message is then read.
        /// </summary>
        private void HandleException(Exception ex, String msgBoxMessage)
        {
            string msg = "";
            string innerExMessage = "";
            string stackTrace = "";

            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace();
            if (st != null)
            {
                stackTrace = "Stack trace : " + st.ToString();
            }

            if (ex != null)
            {
                msg = ex.Message;
                for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
                {
                    innerExMessage += " Inner exception : ";
                    innerExMessage += inner.Message;
                }
            }

            string str = "Exception encountered in ImageRecovery UI: " + msg + " " + innerExMessage + " " + stackTrace;
            if (logger != null)
            {
                logger.LogMessage(str, LogLevel.ERROR);    //log it (not to UI)
            }
            Console.WriteLine(str);  //print it (not to the UI)

            //if they passed in a msg for a msgbox, do that
            if (msgBoxMessage != null && msgBoxMessage.Length > 0)
            {
                if (ex.Message.Length > 0)
                {
                    msgBoxMessage += "\nSpecific error was: " + ex.Message;
                }

                MessageBox.Show(msgBoxMessage, "TelriRo - Recovery App Exception", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        } //end HandleException()

                

        private void CalculateFeedback()
        {
            // The text is fixed, so after the first call the Feedback setter swallows every
            // repeat.
            var res = String.Format(" You have mapped N Images");
            Feedback = res;
        }

        #endregion behavior

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(String propertyName)
        {
            // The local copy keeps a handler that is removed on another thread between the null
            // check and the call from causing a NullReferenceException.
            PropertyChangedEventHandler ev = PropertyChanged; // thread-safe 
            if (ev != null)
            {
                // let's give everybody a chance to listen in on this event

                ev(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion INotifyPropertyChanged

    }

}
