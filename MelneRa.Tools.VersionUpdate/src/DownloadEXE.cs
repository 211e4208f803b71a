using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;
using MelneRa.Common.Args;
using MelneRa.Logger;
using Ionic.Zip;

using System.Windows.Threading;


namespace MelneRa.Tools.VersionUpdate
{

    public class DownloadEXE : INotifyPropertyChanged
    {
        private Arguments callerArgs;
        private MainWindow mainWindow;

        private BackgroundWorker waitAppExit;
        private BackgroundWorker waitExeDownload;
        private DispatcherTimer Timer;

        private VLLogger logger;

        private string oldVersionFolder = "";
        private string exeVersionInZipFile = "";
        public bool updateProgramCompletedSuccessfully = false;

        #region Used for Text Binding updating

        private string _StatusString;
        public string StatusString
        {
            get
            {
                return _StatusString;
            }
            set
            {
                // Assigning the current value raises no notification.
                if (_StatusString == value) return;

                _StatusString = value;
                OnPropertyChanged("StatusString");
            }
        }

        private System.Windows.Visibility _StatusVisibility;
        public System.Windows.Visibility StatusVisibility
        {
            get
            {
                return _StatusVisibility;
            }
            set
            {
                if (_StatusVisibility == value) return;

                _StatusVisibility = value;
                OnPropertyChanged("StatusVisibility");
            }
        }

        private string _downloadStatus;
        /// <summary>
        /// Unlike the other properties, changes to this one are not announced to bindings.
        /// </summary>
        public string downloadStatus
        {
            get
            {
                return _downloadStatus;
            }
            set
            {
                if (_downloadStatus == value) return;

                _downloadStatus = value;
            }
        }

        private string _ButtonText;
        public string ButtonText
        {
            get
            {
                return _ButtonText;
            }
            set
            {
                if (_ButtonText == value) return;

                _ButtonText = value;
                OnPropertyChanged("ButtonText");
            }
        }

        private System.Windows.Visibility _ButtonTextVisibility;
        public System.Windows.Visibility ButtonTextVisibility
        {
            get
            {
                return _ButtonTextVisibility;
            }
            set
            {
                if (_ButtonTextVisibility == value) return;

                _ButtonTextVisibility = value;
                OnPropertyChanged("ButtonTextVisibility");
            }
        }
        #endregion

        public DownloadEXE(MelneRa.Common.Args.Arguments args, MainWindow mw)
        {
            this.mainWindow = mw;
            this.callerArgs = args;

            // The logger file name is kept without its extension, because ExitApp adds ".log"
            // itself. "App.log" becomes "App". A name that is exactly ".log" is left unchanged
            // because of the length check.
            if (callerArgs.loggerName != null && callerArgs.loggerName.Length > 4)
            {
                String substring = callerArgs.loggerName.Substring(callerArgs.loggerName.Length - 4, 4);
                if (substring == ".log")
                {
                    callerArgs.loggerName = callerArgs.loggerName.Remove(callerArgs.loggerName.Length - 4);
                }
            }

            if (callerArgs.loggerName != null && callerArgs.loggerName != "")
            {
                logger = VLLogger.CreateLoggerInstance(callerArgs.loggerName);
                logger.LogMessage("DownloadEXE constructor using log file {0}.log", callerArgs.loggerName);
            }
            else
            {
                // Fallback order for the log name: the given name, then assemblyName, then
                // "UpdateProgram". Every branch creates the logger, and the constructor relies on
                // it from here on.
                if (callerArgs.loggerName == null || callerArgs.loggerName == "")
                {
                    if (callerArgs.assemblyName != null && callerArgs.assemblyName != "")
                    {
                        callerArgs.loggerName = callerArgs.assemblyName;
                        logger = VLLogger.CreateLoggerInstance(callerArgs.loggerName);
                        logger.LogMessage("DownloadEXE constructor: using log file {0}", callerArgs.loggerName);
                    }
                    else
                    {
                        callerArgs.loggerName = "UpdateProgram";
                        logger = VLLogger.CreateLoggerInstance(callerArgs.loggerName);
                        logger.LogMessage("DownloadEXE constructor: using log file {0}.log", callerArgs.loggerName);
                    }
                }
            }

            // ExitApp ends the process, so the constructor does not return when neither
            // zipPackageUrl nor url is set. mainWindow is assigned first because ExitApp uses it.
            if (callerArgs.zipPackageUrl == null || callerArgs.zipPackageUrl == "")
            {
                if (callerArgs.url != null && callerArgs.url != "")
                {
                    callerArgs.zipPackageUrl = callerArgs.url;
                    logger.LogMessage("zip package url = {0}", callerArgs.url);
                }
                else
                {
                    logger.LogMessage("Error: zip package url is invalid (null or empty string) (code 81)", LogLevel.ERROR);
                    this.ExitApp(81, "01 Invalid update url (code 81)~");
                }
            }
            else
            {
                logger.LogMessage("zip package url = {0}", callerArgs.zipPackageUrl);
            }

            if (callerArgs.zipPackageFileName == null || callerArgs.zipPackageFileName == "")
            {
                if (callerArgs.assemblyName != null && callerArgs.assemblyName != "")
                {
                    // Derived from the assembly name: "Foo" gives "FooUpdate.zip". The xml and exe
                    // names below follow the same pattern, giving "FooUpdate.xml" and "Foo.exe".
                    callerArgs.zipPackageFileName = callerArgs.assemblyName + "Update.zip";
                    logger.LogMessage("zip package file name = {0}", callerArgs.zipPackageFileName);
                }
                else
                {
                    logger.LogMessage("Error: zip filename is invalid (null or empty string) (code 82)", LogLevel.ERROR);
                    this.ExitApp(82, "01 Invalid update filename (code 82)~");
                }
            }
            else
            {
                logger.LogMessage("zip package file name = {0}", callerArgs.zipPackageFileName);
            }

            // Missing xml and exe settings are only logged here. They fail later, when the path is
            // used.
            if (callerArgs.xmlURL == null || callerArgs.xmlURL == "")
            {
                if (callerArgs.url != null && callerArgs.url != "")
                {
                    callerArgs.xmlURL = callerArgs.url;
                    logger.LogMessage("xml url = {0}", callerArgs.url);
                }
                else
                {
                    logger.LogMessage("Error: xml url is invalid (null or empty string)", LogLevel.ERROR);
                }
            }
            else
            {
                logger.LogMessage("xml url = {0}", callerArgs.xmlURL);
            }

            if (callerArgs.xmlFileName == null || callerArgs.xmlFileName == "")
            {
                if (callerArgs.assemblyName != null && callerArgs.assemblyName != "")
                {
                    callerArgs.xmlFileName = callerArgs.assemblyName + "Update.xml";
                    logger.LogMessage("xml file name = {0}", callerArgs.xmlFileName);
                }
                else
                {
                    logger.LogMessage("Error: xml filename is invalid (null or empty string)", LogLevel.ERROR);
                }
            }
            else
            {
                logger.LogMessage("xml file name = {0}", callerArgs.xmlFileName);
            }

            if (callerArgs.exeFileName == null || callerArgs.exeFileName == "")
            {
                if (callerArgs.assemblyName != null && callerArgs.assemblyName != "")
                {
                    callerArgs.exeFileName = callerArgs.assemblyName + ".exe";
                    logger.LogMessage("exe file name = {0}", callerArgs.exeFileName);
                }
                else
                {
                    logger.LogMessage("Error: exe filename is invalid (null or empty string)", LogLevel.ERROR);
                }
            }
            else
            {
                logger.LogMessage("exe file name = {0}", callerArgs.exeFileName);
            }

            if (callerArgs.manifestoFileName == null || callerArgs.manifestoFileName == "")
            {
                // String concatenation treats a null assemblyName as empty, so the default is then
                // "UpdateManifesto.txt".
                callerArgs.manifestoFileName = callerArgs.assemblyName + "UpdateManifesto.txt";
            }

            // The backing fields are set directly and then announced, so bindings are notified
            // even though the values start at their defaults.
            this._StatusVisibility = System.Windows.Visibility.Hidden;
            OnPropertyChanged("StatusVisibility");
            this._ButtonTextVisibility = System.Windows.Visibility.Hidden;
            OnPropertyChanged("ButtonTextVisibility");

            // Created once. RunWorkerAsync throws if this worker is started again while it is
            // still busy.
            waitAppExit = new BackgroundWorker();
            waitAppExit.DoWork += new DoWorkEventHandler(waitAppExit_bgw_DoWork);
            waitAppExit.RunWorkerCompleted += new RunWorkerCompletedEventHandler(waitAppExit_bgw_RunWorkerCompleted);
        }

        /// <summary>
        /// The completed event is raised on the thread that started the worker. When
        /// WaitForTargetApplicationToExit runs on the UI thread, Timer is therefore assigned before
        /// this handler runs. Only "SUCCESS" continues to the download; ERROR_UNSUPPORTED_EXT and
        /// the exception results all exit with code 52.
        /// </summary>
        private void waitAppExit_bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            string waitReturn = (string)e.Result;

            Timer.Stop();

            if (waitReturn == "SUCCESS")
            {
                logger.LogMessage("{0} has closed. Return from work thread was {1}. Start downloading the new version...", callerArgs.exeFileName, waitReturn);

                this._StatusString = "A newer version is being installed.";
                OnPropertyChanged("StatusString");

                DownloadZipFromServer();
            }
            else if (waitReturn == "ERROR_TIMEOUT")
            {
                logger.LogMessage("Error: Timed out waiting for {0} to exit. The Update Program can't be run while the application is running. (code 51)", callerArgs.exeFileName);
                this.ExitApp(51, "00 Timed out waiting for the application to exit. The Update Program can't run while the application is open. (code 51)~");
            }
            else
            {
                logger.LogMessage("Error: The Update Program encountered an error while waiting for the target app to exit - return code was {0}. (code 52)", waitReturn);
                this.ExitApp(52, "01 The Update Program encountered an error while waiting for the target application to exit. (code 52)~");
            }
        }

        private void waitAppExit_bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            string targetExe = (string)e.Argument;

            Boolean firstTime = true;
            int waitCount = 0;

            string extension;
            string waitReturn = "";

            string appProcessName = targetExe;
            string appFilename = "";

            logger.LogMessage("Waiting for {0} to exit...", callerArgs.exeFileName);

            do
            {
                try
                {
                    // The ".exe" suffix is stripped once, on the first pass, and appFilename is
                    // reused on every later poll. The comparison is ordinal, so "App.EXE" is
                    // rejected.
                    if (firstTime && appProcessName != null && appProcessName.Length > 4)
                    {
                        extension = appProcessName.Substring(appProcessName.Length - 4, 4);
                        if (extension == ".exe")
                        {
                            appFilename = appProcessName.Remove(appProcessName.Length - 4);
                        }
                        else
                        {
                            e.Result = "ERROR_UNSUPPORTED_EXT";
                            return;
                        }
                    }

                    Process[] processes = Process.GetProcessesByName(appFilename);

                    if (processes.Length == 0)
                    {
                        waitReturn = "SUCCESS";
                        logger.LogMessage("{0} has exited.");
                        break;
                    }
                }
                catch (System.InvalidOperationException invalidEx)
                {
                    logger.LogMessage("GetProcessByName() threw InvalidOperationException exception.", LogLevel.EXCEPTION);
                    HandleException(invalidEx);

                    waitReturn = "ERROR_INVALID_OPERATION_EXCEPTION";
                }
                catch (Exception ex)
                {
                    logger.LogMessage("Exception error encountered. Exception message: {0}", ex.Message, LogLevel.EXCEPTION);
                    HandleException(ex);

                    waitReturn = "ERROR_GENERAL_EXCEPTION";
                }

                // The post-increment makes the 122nd check the one that times out. That is 121
                // sleeps of 250 ms, about 30.25 seconds. An exception also ends the loop after
                // this iteration, because waitReturn is no longer empty. On the last iteration the
                // timeout result replaces the exception result.
                if (waitCount++ > 120)
                {
                    logger.LogMessage("Timed out after 30 seconds waiting for {0} to close", callerArgs.exeFileName, LogLevel.EXCEPTION);
                    waitReturn = "ERROR_TIMEOUT";
                }
                else
                {
                    Thread.Sleep(250);
                }

                firstTime = false;
            }
            while (waitReturn == "");

            logger.LogMessage("Wait for app to exit worker thread is exiting with code {0}", waitReturn);
            e.Result = waitReturn;
        }

        void Timer_Tick(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// "SUCCESS" means the download or the wait has been started, not that the update finished;
        /// the outcome is reported through ExitApp. GetProcessesByName takes a name without
        /// extension, so "App.exe" is searched for as "App". A name of four characters or fewer is
        /// rejected before any process lookup.
        /// </summary>
        public string WaitForTargetApplicationToExit(string targetExe)
        {
            this._StatusString = "A newer version is being installed.";
            this._StatusVisibility = System.Windows.Visibility.Visible;
            OnPropertyChanged("StatusString");
            OnPropertyChanged("StatusVisibility");

            this._ButtonTextVisibility = System.Windows.Visibility.Visible;
            OnPropertyChanged("ButtonTextVisibility");

            this._ButtonText = "Cancel";
            OnPropertyChanged("ButtonText");

            logger.LogMessage("Wait for {0} to exit...", callerArgs.exeFileName);

            string extension;

            string appProcessName = targetExe;
            string appFilename = targetExe;

            if (appFilename != null && appFilename.Length > 4)
            {
                extension = appFilename.Substring(appFilename.Length - 4, 4);
                if (extension == ".exe")
                {
                    appProcessName = appFilename.Remove(appFilename.Length - 4);
                }
                else
                {
                    logger.LogMessage("Error: File extension of running process ({0}) was not 'exe'. It was '{1}'", callerArgs.exeFileName, extension, LogLevel.ERROR);
                    return "ERROR_UNSUPPORTED_EXTENSION";
                }
            }
            else
            {
                if (appFilename == null)
                {
                    logger.LogMessage("Error: Invalid process name = null", LogLevel.ERROR);
                }
                else
                {
                    logger.LogMessage("Error: Invalid process name is less than 4 characters ({0})", callerArgs.exeFileName, LogLevel.ERROR);
                }
                return "ERROR_INVALID_EXE_NAME";
            }

            Process[] processes = Process.GetProcessesByName(appProcessName);

            if (processes.Length == 0)
            {
                logger.LogMessage("{0} isn't running. Start download of {1} from server (url: {2}).", callerArgs.exeFileName, callerArgs.zipPackageFileName, callerArgs.zipPackageUrl);
                // If nothing is running, the download starts at once without the wait worker or
                // the timer.
                DownloadZipFromServer();
                return "SUCCESS";
            }

            this._StatusString = "Waiting for " + callerArgs.exeFileName + " to exit";
            OnPropertyChanged("StatusString");

            logger.LogMessage("{0} is running. Start background thread to wait for it to exit.", callerArgs.exeFileName);

            // The full name, with extension, is passed on because the worker strips ".exe" itself.
            waitAppExit.RunWorkerAsync(targetExe);

            // The timer is created after the worker starts. Its Tick handler does nothing; it is
            // only stopped when the wait completes.
            Timer = new DispatcherTimer();
            Timer.Interval = new TimeSpan(0, 0, 1);
            Timer.Tick += new EventHandler(Timer_Tick);
            Timer.Start();

            return "SUCCESS";
        }

        private void DownloadZipFromServer()
        {
            logger.LogMessage("Starting background thread to download the zip file.");
            
            // A new worker is created for each download, with its own handlers.
            waitExeDownload = new BackgroundWorker();
            waitExeDownload.DoWork += new DoWorkEventHandler(waitExeDownload_bgw_DoWork);
            waitExeDownload.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(waitZipDownload_bgw_RunWorkerCompleted);
            this._StatusString = "The latest version is being downloaded from the server.";
            OnPropertyChanged("StatusString");

            waitExeDownload.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on a worker thread, so the confirmation box here is shown off the UI thread. Cancel
        /// is checked only once, before the download starts; a click during the download is handled
        /// by the completed handler. Results are plain strings that the completed handler maps to
        /// exit codes.
        /// </summary>
        private void waitExeDownload_bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            string retString = "";

            logger.LogMessage("Background thread started to download {0} from server (url: {1}).", callerArgs.zipPackageFileName, callerArgs.zipPackageUrl);

            WebClient webClient = new WebClient();

            string ex = "";
            string curDir = "";
            string targetZipFile = "";

            if (mainWindow.exitButtonClick)
            {
                logger.LogMessage("The Cancel button was clicked.");

                MessageBoxResult result = System.Windows.MessageBox.Show("Stopping the update. Are you sure?", "TelriRo Update", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Asterisk);
                if (result.Equals(System.Windows.MessageBoxResult.Yes))
                {
                    logger.LogMessage("The user has opted to exit the Update Program.");
                    ExitApp(10, "00 Update was cancelled by user.");

                    e.Result = "CANCEL";
                    e.Cancel = true;
                    return;
                }
                else
                {
                    mainWindow.exitButtonClick = false;
                    logger.LogMessage("The user has opted to NOT exit the Update Program.");
                }
            }

            try
            {
                curDir = System.IO.Directory.GetCurrentDirectory();
                targetZipFile = curDir + "\\" + callerArgs.zipPackageFileName;
                // The URL is the package base plus "/" plus the file name: "<url>" and
                // "FooUpdate.zip" give "<url>/FooUpdate.zip". The base must not end with "/". The
                // file is saved in the current directory under the same name.
                string url = callerArgs.zipPackageUrl + "/" + callerArgs.zipPackageFileName;

                logger.LogMessage("Download zip file from server. url = {0}, download dir: {1}", url, targetZipFile);
                webClient.DownloadFile(new Uri(url), targetZipFile);
            }
            catch (UnauthorizedAccessException uaex)
            {
                logger.LogMessage("waitExeDownload_bgw_DoWork(): Exception Error: UnauthorizedAccessException.", LogLevel.EXCEPTION);
                retString = "ERROR_UNAUTORIZED_ACCESS_EXCEPTION";
                ex = uaex.Message;
                HandleException(uaex);
            }
            catch (ArgumentNullException anex)
            {
                logger.LogMessage("waitExeDownload_bgw_DoWork(): Exception Error: ArgumentNullException.", LogLevel.EXCEPTION);
                retString = "ERROR_ARGUMENT_NULL_EXCEPTION";
                ex = anex.Message;
                HandleException(anex);
            }
            catch (WebException webex)
            {
                logger.LogMessage("waitExeDownload_bgw_DoWork(): Exception Error: WebException.", LogLevel.EXCEPTION);
                retString = "ERROR_WEB_EXCEPTION";
                ex = webex.Message;

                Exception ae = webex.GetBaseException();
                if (ae != null)
                {
                    logger.LogMessage("Base Exception to Web Exception is: {0}", ae.Message, LogLevel.ERROR);
                    // A 404 is recognised only by the exception message containing this exact
                    // text. Any other WebException stays ERROR_WEB_EXCEPTION, which maps to exit
                    // code 58 rather than 44.
                    bool isNotFound = ae.Message.Contains("(404) Not Found");
                    if (isNotFound)
                    {
                        logger.LogMessage("Error: The file wasn't found on the server. (code 44)", LogLevel.ERROR);
                        retString = "ERROR_WEB_EXCEPTION_FILE_NOT_FOUND";
                    }
                }

                HandleException(webex);
            }
            catch (NotSupportedException nsex)
            {
                logger.LogMessage("waitExeDownload_bgw_DoWork(): Exception Error: NotSupportedException.", LogLevel.EXCEPTION);
                retString = "ERROR_NOT_SUPPORTED_EXCEPTION";
                ex = nsex.Message;
                HandleException(nsex);
            }
            catch (Exception eex)
            {
                logger.LogMessage("waitExeDownload_bgw_DoWork(): Exception Error: Exception.", LogLevel.EXCEPTION);
                retString = "ERROR_GENERAL_EXCEPTION";
                ex = eex.Message;
                HandleException(eex);
            }

            // There was an exception - return an error.
            if (retString != "")
            {
                // A non-empty retString means one of the handlers above ran, so the file checks
                // below are skipped.
                logger.LogMessage("Exception error during DownloadFile() - Exception message: {0}. Return string is {1}", ex, retString, LogLevel.EXCEPTION);

                e.Result = retString;
                return;
            }

            // Now see if the file is where it is supposed to be...
            logger.LogMessage("No exceptions were caught during DownloadZipFile() - next see if the file ({0}) is there...", curDir + "\\" + callerArgs.zipPackageFileName);

            try
            {
                if (targetZipFile == null || targetZipFile == "")
                {
                    logger.LogMessage("Invalid parameter - current directory and filename is null or empty. (code 45)", LogLevel.ERROR);
                    e.Result = "ERROR_BAD_PARAMETER";
                    return;
                }

                logger.LogMessage("Calling File.Exists({0})", targetZipFile);

                if (!File.Exists(targetZipFile))
                {
                    logger.LogMessage("Error: No error was reported on the download but the zip file ({0}) wasn't found in {1}! (code 47)", callerArgs.zipPackageFileName, curDir, LogLevel.EXCEPTION);
                    e.Result = "ERROR_ZIP_DOWNLOAD";
                    return;
                }

                string filePath = curDir + "\\" + callerArgs.zipPackageFileName;
                FileInfo fileSize = new FileInfo(filePath);

                long fSize = fileSize.Length;
                // A zero-length file is treated the same as a missing one. Both produce
                // ERROR_ZIP_DOWNLOAD, which maps to exit code 46.
                if (fSize == 0)
                {
                    logger.LogMessage("Error: Zip file was downloaded but the file size = 0. (code 46)", LogLevel.EXCEPTION);
                    e.Result = "ERROR_ZIP_DOWNLOAD";
                    return;
                }

                logger.LogMessage("Success: Zip file was downloaded. File size was {0} bytes", fileSize.Length);
                e.Result = "SUCCESS_ZIP_DOWNLOAD";
            }
            catch (Exception exec)
            {
                logger.LogMessage("Exception error caught in waitExeDownload_bgw_DoWork while checking file exists was: {0}", exec.Message, LogLevel.EXCEPTION);
                HandleException(exec);

                logger.LogMessage("Unexpected condition while checking zip file. The function should have already returned. (code 50)", LogLevel.ERROR);
                e.Result = "ERROR_CHECKING_ZIP_FILE";
                return;
            }
        }

        /// <summary>
        /// Checks run in this order: worker error, cancellation, a "CANCEL" result, a Cancel click
        /// during the download, and then the result string. Any ExitApp call ends the process, so a
        /// later branch never runs after one has exited.
        /// </summary>
        private void waitZipDownload_bgw_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            string dlReturn = "";
            string unzipReturn = "";

            bool successfulUpdate = false;

            if (e.Error != null)
            {
                logger.LogMessage("An error was returned in the 'event' argument while the zip file was being downloaded and decrypted. The error was {0} (code 53)", e.Error.Message, LogLevel.ERROR);
                this.ExitApp(53, "01 An error occurred while downloading and decrypting server files. (code 53)~");
                return;
            }
            else if (e.Cancelled)
            {
                logger.LogMessage("Back in worker completed - Cancel was selected by user. Exiting from 1.", e.Error.Message);
                ExitApp(10, "00 Update was cancelled by user.");
                return;
            }

            dlReturn = (string)e.Result;

            if ((string)e.Result == "CANCEL")
            {
                logger.LogMessage("Back in worker completed - Cancel was selected by user. Exiting from 2.", e.Error.Message);
                ExitApp(10, "00 Update was cancelled by user.");
                return;
            }
            // Second cancel check, for a click made while the download was in progress.
            if (mainWindow.exitButtonClick)
            {
                logger.LogMessage("The Cancel button was clicked.");

                MessageBoxResult result = System.Windows.MessageBox.Show("Stopping the update. Are you sure?", "TelriRo Update", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Asterisk);
                if (result.Equals(System.Windows.MessageBoxResult.Yes))
                {
                    logger.LogMessage("The user has opted to exit the Update Program.");

                    ExitApp(10, "00 Update was cancelled by user.");
                    return;
                }
                else
                {
                    mainWindow.exitButtonClick = false;
                    logger.LogMessage("The user has opted to NOT exit the Update Program.");
                }
            }

            if (dlReturn == "SUCCESS_ZIP_DOWNLOAD")
            {
                if (callerArgs.zipPackageFileName != null && callerArgs.zipPackageFileName != "" &&
                     callerArgs.zipPackageUrl != null && callerArgs.zipPackageUrl != "")
                {
                    try
                    {
                        string curDir = System.IO.Directory.GetCurrentDirectory();
                        // root is the drive root of the current directory, and exePath is appended
                        // to it directly. With curDir "C:\Work" and exePath "Apps\Foo", the work
                        // folder is "C:\Apps\FooNewVersion", a sibling of "C:\Apps\Foo". exePath
                        // must therefore be relative to the root and must not end in a separator.
                        // A trailing separator would place NewVersion inside the folder that is
                        // later moved.
                        string root = Path.GetPathRoot(curDir);

                        logger.LogMessage("Create new folder {0} and extract zip files there.", root + callerArgs.exePath + "NewVersion");
                        string tempFolder = root + callerArgs.exePath + "NewVersion";

                        // A NewVersion folder left by an earlier run is renamed out of the way,
                        // because CreateDirectory would reuse it and its old files would mix with
                        // the new ones. The suffix is not zero-padded: 9:05:03 gives "_9_5_3". A
                        // second leftover with the same suffix makes Move throw, and that is
                        // reported as code 56.
                        if (Directory.Exists(tempFolder))
                        {
                            DateTime now = DateTime.Now;
                            string hour = now.Hour.ToString();
                            string minute = now.Minute.ToString();
                            string second = now.Second.ToString();
                            logger.LogMessage("Found {0} already exists from a previous update that failed. Renaming (appending time stamp) to prevent an error.", tempFolder);
                            Directory.Move(tempFolder, tempFolder + "_" + hour + "_" + minute + "_" + second);
                        }

                        DirectoryInfo extractDir = Directory.CreateDirectory(root + callerArgs.exePath + "NewVersion");

                        if (!extractDir.Exists)
                        {
                            logger.LogMessage("Error: Unable to create new folder '{0}' for zip file extraction. (code 54)", root + callerArgs.exePath + "NewVersion", LogLevel.EXCEPTION);
                            this.ExitApp(54, "01 Unable to create new folder to install new files. (code 54)~");
                        }
                        else
                        {
                            logger.LogMessage("Success: New folder created for file extraction was {0}", extractDir.FullName);

                            logger.LogMessage("Crack open the zip file...");

                            String zipFileName = callerArgs.zipPackageFileName;
                            String password = "ZIP_PASSWORD_PLACEHOLDER";
                            String zipContainerDir = extractDir.FullName;

                            logger.LogMessage("Contents of zip file: ");

                            // The zip is opened by its bare file name, so it resolves against the
                            // current directory. That is where the worker saved it.
                            using (ZipFile zip = Ionic.Zip.ZipFile.Read(zipFileName))
                            {
                                zip.Encryption = EncryptionAlgorithm.WinZipAes256;

                                foreach (ZipEntry e1 in zip)
                                {
                                    // Every entry is extracted with the same password, and
                                    // existing files in the extraction folder are overwritten
                                    // without notice.
                                    e1.ExtractWithPassword(zipContainerDir, ExtractExistingFileAction.OverwriteSilently, password); 
                                    logger.LogMessage("item: {0}, date: {1}, comp ratio: {2}; ", e1.FileName, e1.LastModified.ToString("yyyy-MM-dd HH:mm:ss"), e1.CompressionRatio);
                                }
                            }

                            // Check extracted files against manifesto list
                            try
                            {
                                // tempFolder and extractDir.FullName name the same folder, so the
                                // manifest is read from the extracted files.
                                string manifestoPath = tempFolder + "\\" + callerArgs.manifestoFileName;

                                if (File.Exists(manifestoPath))
                                {
                                    logger.LogMessage("Checking files listed in the manifesto ({0}) against unzipped files...", callerArgs.manifestoFileName);

                                    int foundInList = 0;
                                    int manifestoItems = 0;
                                    string missingItems = "";

                                    String line;
                                    StreamReader file = new StreamReader(manifestoPath);

                                    while ((line = file.ReadLine()) != null)
                                    {
                                        // Each manifest line is a path relative to the extraction
                                        // folder. Only lines starting with "// " (slash, slash,
                                        // space) are skipped. A blank line still counts as an item
                                        // and is reported missing, because File.Exists is false
                                        // for a folder path. Missing files produce a warning and a
                                        // status line only; extraction has already happened.
                                        if (!line.StartsWith("// ", StringComparison.Ordinal))
                                        {
                                            string x = tempFolder + "\\" + line;

                                            if (File.Exists(x))
                                                foundInList++;
                                            else
                                            {
                                                missingItems += line + "; ";
                                            }

                                            manifestoItems++;
                                        }
                                    }

                                    if (foundInList != manifestoItems)
                                    {
                                        logger.LogMessage("Some files in the manifesto are missing. The missing files are: {0} (code 79)", missingItems, LogLevel.WARNING);
                                        this.WriteToStatusLogFile("01 Some files are missing from the update. (code 79)~");        // Not a fatal error, just report it in the status file
                                    }
                                    else
                                    {
                                        logger.LogMessage("All files in the Manifesto were found.");
                                        // Just ignore success
                                    }

                                    file.Close();
                                }
                                else
                                {
                                    logger.LogMessage("No manifesto file ({0}) was found. Skipping manifesto check.", manifestoPath);
                                }
                            }
                            catch (Exception em)
                            {
                                logger.LogMessage("Caught exception while checking manifesto. Exception was {0}", em.Message, LogLevel.ERROR);
                            }

                            // Extract version from zip folder file
                            Boolean exeVersionCheckFail = false;

                            string zippedExeVersionStr = mainWindow.mwd.compVers.GetTargetFileVersion_wpf(root + callerArgs.exePath + "NewVersion\\" + callerArgs.exeFileName, false);
                            string installedExeVersionStr = mainWindow.mwd.compVers.GetTargetFileVersion_wpf(root + callerArgs.exePath + "\\" + callerArgs.exeFileName, false);

                            Version zippedExeVersion = null;
                            Version installedExeVersion = null;

                            zippedExeVersion = Version.Parse(zippedExeVersionStr);
                            installedExeVersion = Version.Parse(installedExeVersionStr);

                            int compareResult = zippedExeVersion.CompareTo(installedExeVersion);

                            if (compareResult > 0)      // a > b
                            {
                                logger.LogMessage("Check: the downloaded exe version ({0}) is newer than the installed exe version ({1})", zippedExeVersionStr, installedExeVersionStr);
                            }
                            else if (compareResult <= 0)   // a < return -1;  a == b return 0;
                            {
                                logger.LogMessage("Error: The downloaded exe is not newer than the installed exe. The Zipped exe file version is {0}, the installed exe file is {1} (code 61)", zippedExeVersionStr, installedExeVersionStr, LogLevel.ERROR);
                                logger.LogMessage("The Update program is exiting without installing the version downloaded from the server.");
                                this.ExitApp(61, "01 Downloaded version is not newer than the installed version. (code 61)~");

                                exeVersionCheckFail = true;
                            }

                            // Extract the xml version number from the zip file and compare it to the xml file on the server
                            String strXMLRevision = "";
                            String strAppBuildNumber = "";
                            String exeVersionInZipFile = "";
                            string rewt = "";

                            string fullPath = extractDir.FullName + "\\" + callerArgs.xmlFileName;
                            
                            logger.LogMessage("Grab the zipped XML file from {0} and compare it to the one downloaded from the server...", fullPath);
                            rewt = mainWindow.mwd.compVers.ParseXMLForVersion(fullPath, "Revision", out strXMLRevision);

                            // BuildNumber is read only if Revision succeeded. rewt is reused, so
                            // the check below reflects whichever call ran last.
                            if (rewt == "SUCCESS")
                            {
                                rewt = mainWindow.mwd.compVers.ParseXMLForVersion(fullPath, "BuildNumber", out strAppBuildNumber);
                                logger.LogMessage("Revision from zipped xml file is: {0}, Build number is: {1}", strXMLRevision, strAppBuildNumber);
                            }

                            if (rewt != "SUCCESS")
                            {
                                logger.LogMessage("Error: return value from ParseXMLForVersion() indicates an error occurred. Unable to compare server xml version with zip xml version.", LogLevel.ERROR);
                            }
                            else
                            {
                                // Revision and BuildNumber are joined with a dot: Revision "2.1"
                                // and BuildNumber "45" give "2.1.45". Version.Parse needs two to
                                // four numeric parts, so the joined string has to fit that form. A
                                // mismatch with the server's revision is only logged and recorded
                                // in the status file, and the update continues.
                                exeVersionInZipFile = strXMLRevision + "." + strAppBuildNumber;

                                Version zippedXMLFileVersion = null;
                                Version serverXMLFileVersion = null;

                                logger.LogMessage("XML Files: Zipped version string: {0}, server version string: {1}", exeVersionInZipFile, mainWindow.mwd.compVers.serverXMLRevision);

                                zippedXMLFileVersion = Version.Parse(exeVersionInZipFile);
                                serverXMLFileVersion = Version.Parse(mainWindow.mwd.compVers.serverXMLRevision);

                                int xmlVerCompareResult = 1;

                                if (zippedXMLFileVersion != null && serverXMLFileVersion != null)
                                {
                                    xmlVerCompareResult = zippedXMLFileVersion.CompareTo(serverXMLFileVersion);

                                    if (xmlVerCompareResult == 0)      // a == b
                                    {
                                        logger.LogMessage("The two XML files have matching versions ({0})", exeVersionInZipFile);
                                    }
                                    else   // a < return -1;  a == b return 0;
                                    {
                                        logger.LogMessage("Error: The two XML files DON'T have matching versions. The Zipped XML file version reads {0}, the Server XML file reads {1} (code 61)", exeVersionInZipFile, mainWindow.mwd.compVers.serverXMLRevision, LogLevel.ERROR);

                                        if (exeVersionCheckFail == false)
                                        {
                                            this.WriteToStatusLogFile("01 Mismatch with the reported exe version. (code 61)~");
                                        }
                                    }
                                }
                                else
                                {
                                    logger.LogMessage("Error: unable to compare the Update file versions in the XML files. One or both of the values were null.", LogLevel.ERROR);
                                }

                            }  // Endif get version from xml file

                            // From this point on, exceptions are reported as folder-rename
                            // failures (code 59).
                            successfulUpdate = true;

                            //rename old version folder, and new version folder

                            DateTime now2 = DateTime.Now;
                            // The swap is two renames: the install folder becomes exePath plus
                            // "OldVersion_H_M_S", then NewVersion takes the install folder's name.
                            // successfulUpdate is already true here, so an exception from the
                            // first Move is reported as code 59 rather than 56. If only the second
                            // Move fails with IOException or UnauthorizedAccessException, the
                            // files are copied into the install path instead.
                            string oldFolderName = root + callerArgs.exePath;
                            string dHour2 = now2.Hour.ToString();
                            string dMinute2 = now2.Minute.ToString();
                            string dSecond2 = now2.Second.ToString();

                            bool doCopyToInstallFolder = false;

                            string newFolderName = root + callerArgs.exePath + "OldVersion_" + dHour2 + "_" + dMinute2 + "_" + dSecond2;
                            logger.LogMessage("Successfully extracted files. Renaming folders: Rename {0} to {1}", oldFolderName, newFolderName);
                            
                            Directory.Move(oldFolderName, newFolderName);

                            string oldFolderName2 = root + callerArgs.exePath + "NewVersion";
                            string newFolderName2 = root + callerArgs.exePath;

                            logger.LogMessage("Renaming folders: Rename {0} to {1}", oldFolderName2, newFolderName2);

                            try
                            {
                                Directory.Move(oldFolderName2, newFolderName2);
                            }
                            catch (System.IO.IOException)
                            {
                                logger.LogMessage("waitZipDownload_bgw_RunWorkerCompleted(): Exception Error trying to rename NewVersion folder: IOException.", LogLevel.INFO);
                                doCopyToInstallFolder = true;
                            }
                            catch (UnauthorizedAccessException)
                            {
                                logger.LogMessage("waitZipDownload_bgw_RunWorkerCompleted(): Exception Error trying to rename NewVersion folder: UnauthorizedAccessException.", LogLevel.INFO);
                                doCopyToInstallFolder = true;
                            }

                            // When the rename fails, the install path has already been moved away.
                            // DirectoryCopy therefore recreates it and copies NewVersion into it,
                            // after which the work folder is deleted.
                            if (doCopyToInstallFolder)
                            {
                                logger.LogMessage("An error occurred while trying to rename the NewVersion folder. Try copying the contents to the target folder instead.");

                                string sourceDir = root + callerArgs.exePath + "NewVersion";
                                string destDir = root + callerArgs.exePath;

                                try
                                {
                                    DirectoryCopy(sourceDir, destDir, true);
                                }
                                catch (Exception execc)
                                {
                                    logger.LogMessage("An error occurred while trying to copy unzipped files from {0} folder to {1} folder. Exception was {2} (code 59)", sourceDir, destDir, execc.Message, LogLevel.ERROR);
                                    HandleException(execc);

                                    // ExitApp ends the process, so the success log and the delete
                                    // below run only when the copy completed.
                                    this.ExitApp(59, "01 An error occurred while trying to copy installation files to install folder. (code 59)~");
                                }
                                
                                logger.LogMessage("Successfully copied files from {0} to {1}!", sourceDir, destDir);

                                try
                                {
                                    System.IO.Directory.Delete(sourceDir, true);
                                }
                                catch (Exception delex)
                                {
                                    logger.LogMessage("Error trying to delete work folder {0} was {1}", sourceDir, delex.Message);
                                }
                            }

                            // Both values are set together because WriteToStatusLogFile and
                            // ExitApp write to oldVersionFolder once this flag is true. Status
                            // lines written earlier in this run (codes 79 and 61) went to the
                            // install folder before it was renamed. They now sit in
                            // oldVersionFolder, and ExitApp copies that file back into the new
                            // install folder.
                            updateProgramCompletedSuccessfully = true;
                            oldVersionFolder = newFolderName;

                            logger.LogMessage("Finished extracting zip files and renaming directories. One last check to see what the version extracted from the zip file was...");
                            logger.LogMessage("----------------------------------------------------");
                            logger.LogMessage("Successfully updated to version {0}", exeVersionInZipFile);
                            logger.LogMessage("----------------------------------------------------");

                            logger.LogMessage("Exit the Update program and StartNet.cmd will kick off the Recovery App.");

                            MyMain.downloadExeStatus = "SUCCESSFUL_UPDATE";

                            this._StatusString = "Installation of the new version was successfully completed.";
                            OnPropertyChanged("StatusString");

                            ExitApp(0, "03 Successfully updated to the latest version.");
                        }
                    }
                    catch (ArgumentNullException argnullex)
                    {
                        logger.LogMessage("waitZipDownload_bgw_RunWorkerCompleted(): Exception Error: ArgumentNullException.", LogLevel.EXCEPTION);
                        HandleException(argnullex);
                        unzipReturn = "ERROR_ARG_NULL_EXC";
                    }
                    catch (ArgumentException argnullex)
                    {
                        logger.LogMessage("waitZipDownload_bgw_RunWorkerCompleted(): Exception Error: ArgumentException.", LogLevel.EXCEPTION);
                        HandleException(argnullex);
                        unzipReturn = "ERROR_ARG_NULL_EXC";
                    }
                    catch (PathTooLongException argnullex)
                    {
                        logger.LogMessage("waitZipDownload_bgw_RunWorkerCompleted(): Exception Error: PathTooLongException.", LogLevel.EXCEPTION);
                        HandleException(argnullex);
                        unzipReturn = "ERROR_ARG_NULL_EXC";
                    }
                    catch (DirectoryNotFoundException argnullex)
                    {
                        logger.LogMessage("waitZipDownload_bgw_RunWorkerCompleted(): Exception Error: DirectoryNotFoundException.", LogLevel.EXCEPTION);
                        HandleException(argnullex);
                        unzipReturn = "ERROR_ARG_NULL_EXC";
                    }
                    catch (FileNotFoundException argnullex)
                    {
                        logger.LogMessage("waitZipDownload_bgw_RunWorkerCompleted(): Exception Error: FileNotFoundException.", LogLevel.EXCEPTION);
                        HandleException(argnullex);
                        unzipReturn = "ERROR_ARG_NULL_EXC";
                    }
                    catch (IOException argnullex)
                    {
                        logger.LogMessage("waitZipDownload_bgw_RunWorkerCompleted(): Exception Error: IOException.", LogLevel.EXCEPTION);
                        HandleException(argnullex);
                        unzipReturn = "ERROR_ARG_NULL_EXC";
                    }
                    catch (UnauthorizedAccessException argnullex)
                    {
                        logger.LogMessage("waitZipDownload_bgw_RunWorkerCompleted(): Exception Error: UnauthorizedAccessException.", LogLevel.EXCEPTION);
                        HandleException(argnullex);
                        unzipReturn = "ERROR_ARG_NULL_EXC";
                    }
                    catch (NotSupportedException argnullex)
                    {
                        logger.LogMessage("waitZipDownload_bgw_RunWorkerCompleted(): Exception Error: NotSupportedException.", LogLevel.EXCEPTION);
                        HandleException(argnullex);
                        unzipReturn = "ERROR_ARG_NULL_EXC";
                    }
                    catch (InvalidDataException argnullex)
                    {
                        logger.LogMessage("waitZipDownload_bgw_RunWorkerCompleted(): Exception Error: InvalidDataException.", LogLevel.EXCEPTION);
                        HandleException(argnullex);
                        unzipReturn = "ERROR_ARG_NULL_EXC";
                    }
                    catch (Exception argnullex)
                    {
                        logger.LogMessage("waitZipDownload_bgw_RunWorkerCompleted(): Exception Error: Exception.", LogLevel.EXCEPTION);
                        HandleException(argnullex);
                        unzipReturn = "ERROR_ARG_NULL_EXC";
                    }

                    // We got an error, exit!
                    if (unzipReturn != "")
                    {
                        // Failures after successfulUpdate was set happen during the folder swap
                        // (code 59); failures before it happen during extraction or version checks
                        // (code 56).
                        if (successfulUpdate)
                        {
                            logger.LogMessage("An error occurred while trying to rename folders. (code 59)", LogLevel.ERROR);
                            this.ExitApp(59, "01 An error occurred while trying to rename installation folders. (code 59)~");
                        }
                        else
                        {
                            logger.LogMessage("An error occurred during the file extraction sequence. Zip file: {0}. (code 56)", callerArgs.zipPackageFileName, LogLevel.ERROR);
                            this.ExitApp(56, "01 An error occurred during installation file extraction. (code 56)~");
                        }
                        return;
                    }
                }
                else
                {
                    logger.LogMessage("Error: zip file path and/or url is empty. (code 57)", LogLevel.EXCEPTION);
                    this.ExitApp(57, "01 An invalid parameter was used by the Updae Program. (code 57)~");
                }
                // Returns so that the success path never reaches the error mapping below.
                return;
            }

            // There was an error downloading and decrypting the files from the server
            logger.LogMessage("Error: returned e.Result from background worker thread was {0} (code 58)", e.Result, LogLevel.EXCEPTION);

            // ERROR_ZIP_DOWNLOAD covers both a missing file (47) and an empty one (46) and exits
            // with 46. Any result not listed here, including ERROR_WEB_EXCEPTION and the exception
            // results, exits with 58.
            if (dlReturn == "ERROR_WEB_EXCEPTION_FILE_NOT_FOUND")
            {
                this.ExitApp(44, "01 A file was not found on the server. (code 44)~");
            }
            else if (dlReturn == "ERROR_BAD_PARAMETER")
            {
                this.ExitApp(45, "01 An invalid parameter was used in the program. (code 45)~");
            }
            else if (dlReturn == "ERROR_ZIP_DOWNLOAD")
            {
                this.ExitApp(46, "01 The downloaded file was not found, or had a size of 0. (code 46/47)~");
            }
            else if (dlReturn == "ERROR_DECRYPTING_ZIP")
            {
                this.ExitApp(77, "01 Unable to decrypt file downloaded from server. (code 77)~");
            }
            else if (dlReturn == "ERROR_ZIP_DECRYPT")
            {
                this.ExitApp(48, "01 Decrypt error with file downloaded from server. (code 48)~");
            }
            else if (dlReturn == "ERROR_ZIP_FILESIZE")
            {
                this.ExitApp(49, "01 Decrypted file size was 0. (code 49)~");
            }
            else if (dlReturn == "ERROR_CHECKING_ZIP_FILE")
            {
                this.ExitApp(50, "01 Decrypted file size was 0. (code 50)~");
            }
            else
            {
                this.ExitApp(58, "00 An error occurred while downloading the updated files from the server. (code 58)~");
            }
        }

        /// <summary>
        /// Copies recursively and never overwrites: FileInfo.CopyTo with false throws IOException
        /// if a target file already exists. Subfolder contents are copied only when copySubDirs is
        /// true.
        /// </summary>
        private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] dirs = dir.GetDirectories();

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(destDirName))
            {
                // The destination may be missing. During the folder swap it has just been renamed
                // away.
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                file.CopyTo(temppath, false);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }

        public void WriteToStatusLogFile(string errorMsg)
        {
            try
            {
                string curDir;
                string root = "";
                string logFileName = "";

                curDir = System.IO.Directory.GetCurrentDirectory();
                root = Path.GetPathRoot(curDir);

                if (updateProgramCompletedSuccessfully == false)
                {
                    logFileName = root + callerArgs.exePath;
                }
                else
                {
                    logFileName = oldVersionFolder;
                }

                // Text is appended with no line break added, so consecutive messages run together
                // in the file. Before a successful swap the file goes to the install folder; after
                // it, to oldVersionFolder. Failures are logged and not rethrown.
                System.IO.File.AppendAllText(logFileName + "\\UpdateProgramStatus.txt", errorMsg);
            }
            catch (Exception ex)
            {
                logger.LogMessage("An Exception Error occurred while trying to write to the error file.", LogLevel.ERROR);
                HandleException(ex);
                return;
            }
        }

        /// <summary>
        /// Never returns: Environment.Exit ends the process with errorCode from whatever thread
        /// calls it. Code after any ExitApp call does not run. The steps run in a fixed order:
        /// append the status message, copy the status file forward after a successful swap, then
        /// copy the log.
        /// </summary>
        public void ExitApp(int errorCode, string errorFileMessage = "")
        {
            bool doDiagnostics = false;

            // doDiagnostics is always false here, so no pop-up is requested on exit.
            mainWindow.displayPopUpOnExit = doDiagnostics;

            string curDir = System.IO.Directory.GetCurrentDirectory();
            string root = Path.GetPathRoot(curDir);

            string srcName = "";        // Update status message file, if it exists
            string srcRoot = "";
            string destRoot = "";
            string sourcePath = "";
            string destPath = "";

            if (errorFileMessage != "")
            {
                WriteToStatusLogFile(errorFileMessage);
            }

            // The status file is copied only after a successful swap. Until then it was written
            // directly to the install folder.
            if (updateProgramCompletedSuccessfully)
            {
                if (System.IO.File.Exists(oldVersionFolder + "\\UpdateProgramStatus.txt"))
                {
                    srcName = "UpdateProgramStatus.txt";
                    srcRoot = oldVersionFolder;
                    destRoot = root + callerArgs.exePath;

                    sourcePath = System.IO.Path.Combine(srcRoot, srcName);
                    destPath = System.IO.Path.Combine(destRoot, srcName);

                    logger.LogMessage("Copy Update Status file: src = {0}, dest = {1}", sourcePath, destPath);
                    try
                    {
                        System.IO.File.Copy(sourcePath, destPath, true);
                    }
                    catch (Exception e)
                    {
                        logger.LogMessage("An Exception Error occurred while trying to copy the error file.", LogLevel.ERROR);
                        HandleException(e);
                    }
                }
            }

            logger.LogMessage("Exiting Update app.");
            logger.LogInfoMessage(".");
            logger.LogInfoMessage(" ----------  EXITING UPDATE PROGRAM  ----------");
            logger.LogInfoMessage(".");

            // The log is assumed to be in the current directory as loggerName plus ".log", which
            // is why the constructor strips that extension. It is copied over any file of the same
            // name in the install folder. The exit lines above are logged before the copy so they
            // can appear in it.
            srcName = callerArgs.loggerName + ".log";
            srcRoot = curDir;
            destRoot = root + callerArgs.exePath;
            sourcePath = System.IO.Path.Combine(srcRoot, srcName);
            destPath = System.IO.Path.Combine(destRoot, srcName);

            logger.LogMessage("Copy log file so {0} can append to it: src = {1}, dest = {2}", callerArgs.exeFileName, sourcePath, destPath);
            try
            {
                System.IO.File.Copy(sourcePath, destPath, true);
            }
            catch (Exception e)
            {
                logger.LogMessage("An Exception Error occurred while trying to copy the log file.", LogLevel.ERROR);
                HandleException(e);
            }

            Environment.Exit(errorCode);
        }

        #region INotifyPropertyChanged stuff!
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe between the null check and the
        /// call cannot cause a null call.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            var eh = PropertyChanged;
            if (eh != null)
            {
                eh(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        /// <summary>
        /// Handle exceptions
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="msgBoxMessage"></param>
        public void HandleException(Exception ex, string msgBoxMessage = "")
        {
            string exceptionMsg = "";
            string innerExceptionMsg = "";
            string callStackMsg = "";

            System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();

            if (stackTrace != null)
            {
                callStackMsg = "Stack trace : " + stackTrace.ToString();
            }

            if (ex != null)
            {
                exceptionMsg = ex.Message;

                for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
                {
                    innerExceptionMsg += "Inner exception : ";
                    innerExceptionMsg += inner.Message;
                }
            }

            if (logger != null)
            {
                string compLog = "An Exception Error was encountered while trying to download and install the new version. The exception was: "
                    + exceptionMsg + "\n" + innerExceptionMsg + "\n" + callStackMsg;
                logger.LogMessage(compLog, LogLevel.ERROR);
            }
        }
    };

}
