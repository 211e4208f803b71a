/*
 * Checks whether a newer build of a target program is available and starts the update when it is.
 * The constructor fills missing caller arguments with defaults and opens the logger.
 * DownloadXMLFile_wpf then pings the server and starts a BackgroundWorker that downloads an XML
 * file beside the executable. When the worker finishes, its completion handler reads a revision
 * and build number from that XML, and CompareRevisions_wpf compares them with the installed
 * executable's file version, then either hands off to DownloadEXE or exits. Failures append coded
 * messages to a status text file and usually end the process through ExitApp, which copies the log
 * next to the target program.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Net;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Forms;
using Ionic.Zip;
using MelneRa.Common.Args;
using MelneRa.Logger;
using System.Diagnostics; // for stackTrace functions
using System.Threading;

namespace MelneRa.Tools.VersionUpdate
{
    /// <summary>
    /// Holds the state for one update check. Only download_xml_bgw_DoWork runs on a worker thread;
    /// the other steps are reached from the caller or from the worker's completion event.
    /// </summary>
    public class CompareFileVersions : INotifyPropertyChanged
    {
        #region "Class-Level Declarations"

        /// <summary>
        /// Shared by every method. The constructor writes defaults into it (logger name, URLs, file
        /// names), so later readers see the filled-in values rather than what the caller passed.
        /// </summary>
        private Arguments callerArgs = null;
        /// <summary>
        /// Read for the exitButtonClick cancel flag and for the DownloadEXE instance, and written
        /// to clear that flag and displayPopUpOnExit.
        /// </summary>
        private MainWindow mainWindow;
        private BackgroundWorker download_xml_bgw;
        /// <summary>
        /// Started when the download worker starts and stopped in the worker's completion handler.
        /// </summary>
        private DispatcherTimer Timer;

        /// <summary>
        /// Set by the constructor whenever callerArgs is non-null, even if some XML or exe values
        /// could not be filled in; DownloadXMLFile_wpf checks those values again and exits with
        /// code 3 when this flag is false.
        /// </summary>
        public bool ctorArgumentsOK = false;
        /// <summary>
        /// Created in the constructor only when callerArgs is non-null; most methods use it without
        /// a null check, while HandleException checks for null.
        /// </summary>
        private VLLogger logger = null;

        private int waitLoopCount = 0;

        /// <summary>
        /// The setter skips equal values, so assigning the current text raises no PropertyChanged;
        /// the other bound properties below follow the same rule.
        /// </summary>
        public string StatusString
        {
            get { return _StatusString; }
            set
            {
                if (_StatusString == value)
                    return;

                _StatusString = value;
                OnPropertyChanged("StatusString");
            }
        }
        private string _StatusString = null;

        /// <summary>
        /// Collects one "* text" line per reported download error; download_xml_bgw_DoWork also
        /// sends its current value back inside the worker result.
        /// </summary>
        public string StatusTextBlock
        {
            get { return _StatusTextBlock; }
            set
            {
                if (_StatusTextBlock == value)
                    return;

                _StatusTextBlock = value;
                OnPropertyChanged("StatusTextBlock");
            }
        }
        private string _StatusTextBlock = null;

        public Visibility StatusVisibility
        {
            get { return _StatusVisibility; }
            set
            {
                if (_StatusVisibility == value)
                    return;

                _StatusVisibility = value;
                OnPropertyChanged("StatusVisibility");
            }
        }
        private Visibility _StatusVisibility;

        public string ButtonText
        {
            get { return _ButtonText; }
            set
            {
                if (_ButtonText == value)
                    return;

                _ButtonText = value;
                OnPropertyChanged("ButtonText");
            }
        }
        private string _ButtonText = null;

        public Visibility ButtonTextVisibility
        {
            get { return _ButtonTextVisibility; }
            set
            {
                if (_ButtonTextVisibility == value)
                    return;

                _ButtonTextVisibility = value;
                OnPropertyChanged("ButtonTextVisibility");
            }
        }
        private Visibility _ButtonTextVisibility;


        public string serverXMLRevision = "";

        #endregion

        /// <summary>
        /// Leaves every field at its default: callerArgs and logger stay null, ctorArgumentsOK
        /// stays false, and the four parameters are not used.
        /// </summary>
        public CompareFileVersions(string one, string two, string three, string four)
        {

        }

        /// <summary>
        /// Create this object
        /// </summary>
        /// <param name="_callerArgs">arguments passed in by the caller</param>
        /// <param name="mw">main window of the update program</param>
        public CompareFileVersions(Arguments _callerArgs, MainWindow mw)
        {
            this.mainWindow = mw;

            // The status text starts empty so error lines appended later build on an empty string,
            // and the status area stays hidden until DownloadXMLFile_wpf shows it.
            this._StatusTextBlock = "";
            this._StatusVisibility = Visibility.Hidden;

            callerArgs = _callerArgs;

            // With a null callerArgs, none of the setup below runs: logger stays null and
            // ctorArgumentsOK stays false.
            if (callerArgs != null) // if there are no incoming arguments then there's no point in doing anything else.
            {
                // set up logging mechanism so we can log events from other libraries.
                if (callerArgs.loggerName != null && callerArgs.loggerName.Length > 4)
                {
                    // Strips a trailing ".log" to leave a base name, because ExitApp appends
                    // ".log" itself. For example, "Updater.log" becomes "Updater" and ExitApp then
                    // copies "Updater.log". A name of exactly four characters is not trimmed.
                    string ss = callerArgs.loggerName.Substring(callerArgs.loggerName.Length - 4, 4);
                    if (ss == ".log")
                        callerArgs.loggerName = callerArgs.loggerName.Remove(callerArgs.loggerName.Length - 4);
                }
                // The logger name is chosen in this order: the given name, then the assembly name,
                // then a fixed default. Every branch creates the logger, so it is non-null from
                // here on.
                if (callerArgs.loggerName != null && callerArgs.loggerName != "")
                {
                    logger = MelneRa.Logger.VLLogger.CreateLoggerInstance(callerArgs.loggerName);
                    logger.LogMessage("DownloadEXE constructor using log file {0}.log", callerArgs.loggerName, LogLevel.Info);
                }
                else
                {
                    if (null == callerArgs.loggerName || "" == callerArgs.loggerName)
                    {
                        if (callerArgs.assemblyName != null && callerArgs.assemblyName != "")
                        {
                            callerArgs.loggerName = callerArgs.assemblyName;
                            logger = MelneRa.Logger.VLLogger.CreateLoggerInstance(callerArgs.loggerName);
                            logger.LogMessage("DownloadEXE constructor: using log file {0}", callerArgs.loggerName, LogLevel.Info);
                        }
                        else
                        {
                            callerArgs.loggerName = "UpdateProgram"; // create default log file name
                            logger = MelneRa.Logger.VLLogger.CreateLoggerInstance(callerArgs.loggerName);
                            logger.LogMessage("DownloadEXE constructor: using log file {0}.log", callerArgs.loggerName, LogLevel.Info);
                        }
                    }

                }
                logger.LogInfoMessage(".");
                logger.LogInfoMessage(" ----------  STARTING UPDATE PROGRAM  ----------");
                logger.LogInfoMessage(".");

                // make sure we have a url - this is required
                if (callerArgs.zipPackageUrl == null || callerArgs.zipPackageUrl == "")
                {
                    // The zip URL and the XML URL both fall back to the single generic url
                    // argument; if neither is given, the process ends with code 81.
                    if (callerArgs.url != null && callerArgs.url != "")
                    {
                        callerArgs.zipPackageUrl = callerArgs.url; // fall back to the url passed in, if no url is specified.
                        logger.LogMessage("zip package url = {0}", callerArgs.url, LogLevel.Info);

                    }
                    else
                    {
                        logger.LogMessage("Error: zip package url is invalid (null or empty string) (code 81)", LogLevel.Error);
                        // ExitApp terminates the process through Environment.Exit, so the checks
                        // below never run after this call.
                        ExitApp(81, "01 Invalid update url (code 81)~");
                    }
                }
                else
                {
                    logger.LogMessage("zip package url = {0}", callerArgs.zipPackageUrl, LogLevel.Info);
                }

                // make sure we have a filename for the zipped file - this is required
                if (callerArgs.zipPackageFileName == null || callerArgs.zipPackageFileName == "")
                {
                    // The default zip name is the assembly name plus "Update.zip"; for example,
                    // assembly "Viewer" gives "ViewerUpdate.zip". With no assembly name either,
                    // the process exits with code 82.
                    if (callerArgs.assemblyName != null && callerArgs.assemblyName != "")
                    {
                        callerArgs.zipPackageFileName = callerArgs.assemblyName + "Update.zip"; // build a default file name.
                        logger.LogMessage("zip package file name = {0}", callerArgs.zipPackageFileName, LogLevel.Info);
                    }
                    else
                    {
                        logger.LogMessage("Error: zip filename is invalid (null or empty string) (code 82)", LogLevel.Error);
                        ExitApp(82, "01 Invalid update filename (code 82)~");
                    }
                }
                else
                {
                    logger.LogMessage("zip package file name = {0}", callerArgs.zipPackageFileName, LogLevel.Info);
                }

                // make sure we have a url to the xml file - this is required
                if (callerArgs.xmlURL == null || callerArgs.xmlURL == "")
                {
                    // Unlike the zip values, a missing XML URL, XML file name or exe name is only
                    // logged here. The process continues, and the later argument check in
                    // DownloadXMLFile_wpf exits with code 16.
                    if (callerArgs.url != null && callerArgs.url != "")
                    {
                        callerArgs.xmlURL = callerArgs.url; // fall back to the url passed in, if no url is specified.
                        logger.LogMessage("xml url = {0}", callerArgs.url, LogLevel.Info);
                    }
                    else
                    {
                        logger.LogMessage("Error: xml url is invalid (null or empty string)", LogLevel.Error);
                    }
                }
                else
                {
                    logger.LogMessage("xml url = {0}", callerArgs.xmlURL, LogLevel.Info);
                }

                // make sure we have a filename to the xml file - this is required
                if (callerArgs.xmlFileName == null || callerArgs.xmlFileName == "")
                {
                    if (callerArgs.assemblyName != null && callerArgs.assemblyName != "")
                    {
                        // For example, assembly "Viewer" gives "ViewerUpdate.xml", the name that
                        // both the download worker and its completion handler use.
                        callerArgs.xmlFileName = callerArgs.assemblyName + "Update.xml"; // build a default file name.
                        logger.LogMessage("xml file name = {0}", callerArgs.xmlFileName, LogLevel.Info);
                    }
                    else
                    {
                        logger.LogMessage("Error: xml filename is invalid (null or empty string)", LogLevel.Error);
                    }
                }
                else
                {
                    logger.LogMessage("xml file name = {0}", callerArgs.xmlFileName, LogLevel.Info);
                }

                // make sure we have an executable name - this is required
                if (callerArgs.exeFileName == null || callerArgs.exeFileName == "")
                {
                    if (callerArgs.assemblyName != null && callerArgs.assemblyName != "")
                    {
                        // For example, "Viewer" gives "Viewer.exe". CompareRevisions_wpf reads
                        // this file's version, and WaitForTargetApplicationToExit receives this
                        // name.
                        callerArgs.exeFileName = callerArgs.assemblyName + ".exe"; // build a default file name.
                        logger.LogMessage("exe file name = {0}", callerArgs.exeFileName, LogLevel.Info);
                    }
                    else
                    {
                        logger.LogMessage("Error: exe filename is invalid (null or empty string)", LogLevel.Error);
                    }
                }
                else
                {
                    logger.LogMessage("exe file name = {0}", callerArgs.exeFileName, LogLevel.Info);
                }

                this.ctorArgumentsOK = true;
            }
        }

        /// <summary>
        /// Determine the version number for the specified file 
        /// passed in and return it as a string
        /// </summary>
        /// <param name="targetAssemblyFile">
        /// The absolute path of the file to check
        /// </param>
        public string GetTargetFileVersion_wpf(string targetAssemblyFile, bool callFromCompareVersions = true)
        {
            FileVersionInfo fileVersionInfo = null;

            if (targetAssemblyFile == null || targetAssemblyFile == "")
            {
                return ""; // error - nothing passed in
            }

            logger.LogMessage("Get version of file {0}", targetAssemblyFile, LogLevel.Info);

            try
            {
                fileVersionInfo = FileVersionInfo.GetVersionInfo(targetAssemblyFile);
            }
            catch (FileNotFoundException)
            {
                fileVersionInfo = null;

                if (callFromCompareVersions == true)
                {
                    logger.LogMessage("Caught fileNotFoundException thrown by GetVersionInfo() (file not found was {0}. Setting box version to 0.0.0.0 to ensure downloading the latest version from server.", LogLevel.Info);
                }
                else
                {
                    logger.LogMessage("Caught fileNotFoundException thrown by GetVersionInfo() (file not found was {0})", LogLevel.Info);
                }
            }
            catch (Exception e)
            {
                fileVersionInfo = null;

                if (callFromCompareVersions == true)
                {
                    logger.LogMessage("Caught unexpected exception thrown by GetVersionInfo(). Exception was {0}. Setting box version to 0.0.0.0 to ensure downloading the latest version from server.", e.ToString(), LogLevel.Error);
                }
                else
                {
                    logger.LogMessage("Caught unexpected exception thrown by GetVersionInfo(). Exception was {0}", e.ToString(), LogLevel.Error);
                }
            }

            string version = "";
            string[] strArray = null;
            char[] charArray = { '.' };

            if (fileVersionInfo != null)
            {
                // FileVersion can be null or empty for a file without version resources; in that
                // case neither branch below runs and that value is returned unchanged.
                version = fileVersionInfo.FileVersion;

                if (version != null && version.Length > 0)
                {
                    strArray = version.Split(charArray);

                    if (null != strArray && strArray.Length == 4)
                    {
                        string one = strArray[0];
                        string two = strArray[1];
                        string three = strArray[2];
                        string four = strArray[3];

                        logger.LogMessage("Version of {0} on this system is {1}.{2}.{3}.{4}", targetAssemblyFile, one, two, three, four, LogLevel.Info);
                    }
                    else
                    {
                        if (true == callFromCompareVersions)
                        {
                            logger.LogMessage("An error occurred while getting the version number of {0} file on the box. Setting the version to 0.0.0.0 to force an update.", targetAssemblyFile, LogLevel.Error);
                            version = "0.0.0.0"; // 0.0.0.0 is a valid version
                        }
                        else
                        {
                            logger.LogMessage("An error occurred while getting the version number of {0} file on the box.", targetAssemblyFile, LogLevel.Error);
                        }
                    }
                }
            }
            else
            {
                if (true == callFromCompareVersions)
                {
                    logger.LogMessage("An error occurred while getting the version number of {0} file on the box. Setting the version to 0.0.0.0 to force an update.", targetAssemblyFile, LogLevel.Error);
                    version = "0.0.0.0"; // 0.0.0.0 is a valid version
                }
                else
                {
                    logger.LogMessage("An error occurred while getting the version number of {0} file on the box.", targetAssemblyFile, LogLevel.Error);
                }
            }

            return version;
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Extracts every entry of a fixed archive into a fixed folder, overwriting existing files
        /// without asking. It prints one console row per entry with the date, sizes, compression
        /// ratio and an encryption flag.
        /// </summary>
        public void UnzipFileTest()
        {
            string zipToUnpack = "C:\\AAA\\a\\sample.7z";
            string unpackDirectory = "C:\\AAA\\a\\unzipped";

            using (ZipFile zip1 = ZipFile.Read(zipToUnpack))
            {
                foreach (ZipEntry e in zip1)
                {
                    e.Extract(unpackDirectory, ExtractExistingFileAction.OverwriteSilently);

                    // The arguments are listed name first but printed name last: {1} is the date
                    // left-aligned in 22 columns, {2} the uncompressed size, {3} the ratio rounded
                    // to a whole percent, {4} the compressed size, {5} Y or N, and then {0} the
                    // entry name.
                    System.Console.WriteLine("{1,-22} {2,8} {3,5:F0}%   {4,8}  {5,3} {0}",
                                             e.FileName, e.LastModified.ToString("yyyy-MM-dd HH:mm:ss"),
                                             e.UncompressedSize, e.CompressionRatio, e.CompressedSize,
                                             e.UsesEncryption ? "Y" : "N");

                }
            }
        }

        /// <summary>
        /// Download the xml file from the server
        /// </summary>
        public int DownloadXMLFile_wpf()
        {
            // Shows the checking message and a Cancel button before any network work. The backing
            // fields are set directly and the event is raised by hand, so listeners are notified
            // even when a value is unchanged.
            this._StatusString = "Checking to see if a newer version is available...";
            this.OnPropertyChanged("StatusString");

            this._StatusVisibility = Visibility.Visible;
            this.OnPropertyChanged("StatusVisibility");

            this._ButtonText = "Cancel";
            this.OnPropertyChanged("ButtonText");

            this._ButtonTextVisibility = Visibility.Visible;
            this.OnPropertyChanged("ButtonTextVisibility");


            // make sure the relevant args are present - make sure that none of them are null
            if (callerArgs.exeFileName == null || callerArgs.exeFileName == "" ||
                callerArgs.exePath == null || callerArgs.exePath == "" ||
                callerArgs.xmlFileName == null || callerArgs.xmlFileName == "" ||
                callerArgs.xmlURL == null || callerArgs.xmlURL == "" ||
                callerArgs.zipPackageFileName == null || callerArgs.zipPackageFileName == "" ||
                callerArgs.zipPackageUrl == null || callerArgs.zipPackageUrl == "")
            {
                // Reached when any of the six values is null or empty; ExitApp then ends the
                // process with code 16, so nothing below runs.
                logger.LogMessage("Update Program found invalid argument(s) passed in from the encrypted XML file.", callerArgs.xmlFileName, LogLevel.Info);
                ExitApp(16, "01 Configuration argument(s) are invalid. (code 16)~");
            }

            logger.LogMessage("Starting Update Program - download {0} from the server.", callerArgs.xmlFileName, LogLevel.Info);

            // delete an Update Program log file if it exist
            string startupPath = System.IO.Directory.GetCurrentDirectory();
            // The status file lives at the root drive of the current directory joined with
            // callerArgs.exePath, the same path WriteToStatusLogFile appends to. Deleting it first
            // leaves the file holding only this run's messages.
            string directoryPath = System.IO.Path.GetPathRoot(startupPath);
            string exePath = directoryPath + callerArgs.exePath; // exePath (i.e. \TelriRo\Program) is relative, so add it to the root disk drive letter
            string fileName = exePath + "\\UpdateProgramStatus.txt";

            if (System.IO.File.Exists(fileName) == true)
            {
                logger.LogMessage("Deleting {0}", fileName, LogLevel.Info);
                System.IO.File.Delete(fileName);
            }

            // When the constructor did not accept the arguments, the process exits with code 3
            // directly through Environment.Exit, without writing the status file or copying the
            // log as ExitApp does.
            if (this.ctorArgumentsOK == true)
            {
                // verify a network connection by pinging the server and exit if none is available.
                try
                {
                    // Chooses the server to ping: the DNS name if set, otherwise the IP string,
                    // otherwise a fixed host name.
                    string serverAddress = !string.IsNullOrEmpty(callerArgs.xmlServerDNS) ? callerArgs.xmlServerDNS : !string.IsNullOrEmpty(callerArgs.xmlServerIP) ? callerArgs.xmlServerIP : "update-server.example";
                    // Any resolved address that answers counts as a working connection; an empty
                    // address list makes the pool return false, which leads to exit code 17.
                    System.Net.IPAddress[] addresslist = ResolveDNSAddress(serverAddress);
                    bool result = PingIPAddressPool(addresslist);

                    if (result == false)
                    {
                        logger.LogMessage("No Network connection was detected at the start of the Update program. Exit Update App. (code 17)", LogLevel.Error);
                        ExitApp(17, "00 No network connection is available. (code 17)~");
                    }
                    else
                    {
                        logger.LogMessage("Successfully pinged server to verify network connection.", LogLevel.Info);
                    }

                }
                catch (Exception e)
                {
                    // Reached when name resolution or Ping.Send throws; exit code 25 covers both
                    // cases.
                    logger.LogMessage("An exception was thrown while tyring to ping the server. No network connection is available. (code 25)", LogLevel.Info);
                    this.HandleException(e);
                    ExitApp(25, "00 No network connection is available. (code 25)~");
                }

                // First of three cancel checkpoints: here, after the download completes, and
                // before waiting for the target program. Answering No clears exitButtonClick, so
                // the later checkpoints do not ask again for the same click.
                if (true == mainWindow.exitButtonClick)
                {
                    logger.LogMessage("The Cancel button was clicked.", LogLevel.Info);

                    MessageBoxResult result = System.Windows.MessageBox.Show("Stopping the update. Are you sure?", "TelriRo Update", MessageBoxButton.YesNo, MessageBoxImage.Information);
                    if (result.Equals(MessageBoxResult.Yes) == true)
                    {
                        logger.LogMessage("The user has opted to exit the Update Program.", LogLevel.Info);
                        ExitApp(10, "00 Update was cancelled by user.");
                        return 10;
                    }
                    else
                    {
                        mainWindow.exitButtonClick = false;
                        logger.LogMessage("The user has opted to NOT exit the Update Program.", LogLevel.Info);
                    }
                }

                logger.LogMessage("Starting Update Program - download {0} from the server.", callerArgs.xmlFileName, LogLevel.Info);
                // The XML download runs on a worker thread, and
                // download_xml_bgw_RunWorkerCompleted continues the check, so this method returns
                // before the download result is known.
                download_xml_bgw = new BackgroundWorker();
                download_xml_bgw.DoWork += new DoWorkEventHandler(download_xml_bgw_DoWork);
                download_xml_bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(download_xml_bgw_RunWorkerCompleted);
                download_xml_bgw.RunWorkerAsync();


                // create a timer for use while waiting for the worker thread to finish
                this.Timer = new System.Windows.Threading.DispatcherTimer();
                // RunWorkerCompleted is raised through the synchronization context captured by
                // RunWorkerAsync. When this method runs on the UI thread, that handler cannot run
                // until this method returns, so Timer is assigned before the handler stops it.
                this.Timer.Interval = new TimeSpan(0, 0, 1);
                this.Timer.Tick += new EventHandler(Timer_Tick);
                this.Timer.Start();


                // 0 means the check was started, not that it succeeded.
                return 0;
            }
            else
            {
                Environment.Exit(3);
                return 3;
            }
        }

        /// <summary>
        /// Dns.GetHostEntry throws when the name cannot be resolved rather than returning an empty
        /// list; the catch in DownloadXMLFile_wpf turns that into exit code 25.
        /// </summary>
        public IPAddress[] ResolveDNSAddress(string UrlAddress)
        {
            System.Net.IPHostEntry host;
            host = System.Net.Dns.GetHostEntry(UrlAddress);

            return host.AddressList;
        }

        /// <summary>
        /// Tries the addresses in order and stops at the first one that answers. Each silent
        /// address can cost up to two seconds through PingIPAddress.
        /// </summary>
        public bool PingIPAddressPool(IPAddress[] ipAddresses)
        {
            foreach (IPAddress ip in ipAddresses)
            {
                bool result = PingIPAddress(ip.ToString());
                if (result == true)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sends up to two echo requests, each with a one-second timeout, and returns true on the
        /// first success. Ping.Send throws rather than returning false for some failures, such as
        /// an address that is not reachable at all.
        /// </summary>
        public bool PingIPAddress(string ip)
        {
            // The address arrives as text from IPAddress.ToString in PingIPAddressPool, so Parse
            // reads it back into an address.
            IPAddress ipAddress = System.Net.IPAddress.Parse(ip);
            System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
            System.Net.NetworkInformation.PingOptions options = new System.Net.NetworkInformation.PingOptions();

            // Use the default Ttl value which is 128, 
            // but change the fragmentation behavior.
            options.DontFragment = true;

            // Create a buffer of 32 bytes of data to be transmitted.
            string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
            // The 32 ASCII characters give a 32-byte payload.
            byte[] buffer = System.Text.Encoding.ASCII.GetBytes(data);
            int timeout = 1000;

            // Wait a second for a reply.  try this a few times
            int waitSeconds = 2;
            // waitSeconds is the number of attempts, one second each.
            for (int i = 0; i <waitSeconds; i++)
            {
                // Each failed attempt waits up to the 1000 ms timeout, so a host that never
                // answers costs about two seconds before false is returned.
                System.Net.NetworkInformation.PingReply reply = ping.Send(ipAddress, timeout, buffer, options);
                if (reply.Status == System.Net.NetworkInformation.IPStatus.Success)
                {
                    return true;
                }
            }

            return false;
        }

        
        /// <summary>
        /// Handle the result of the worker thread that downloaded the xml file from the server
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void download_xml_bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            bool bXMLFileWasDownloaded = false; // assume the XML file was not downloaded

            // Stops the one-second timer that was started together with the worker.
            this.Timer.Stop();

            logger.LogMessage("The worker thread that was waiting for the XML file to download has finished.", LogLevel.Info);
            // Second cancel checkpoint, reached after the download has finished or failed.
            if (true == mainWindow.exitButtonClick)
            {
                logger.LogMessage("The Cancel button was clicked.", LogLevel.Info);

                MessageBoxResult result = System.Windows.MessageBox.Show("Stopping the update. Are you sure?", "TelriRo Update", MessageBoxButton.YesNo, MessageBoxImage.Information);
                if (result.Equals(MessageBoxResult.Yes) == true)
                {
                    logger.LogMessage("The user has opted to exit the Update Program.", LogLevel.Info);
                    ExitApp(10, "00 Update was cancelled by user.");
                    return;
                }
                else
                {
                    mainWindow.exitButtonClick = false;
                    logger.LogMessage("The user has opted to NOT exit the Update Program.", LogLevel.Info);
                }
            }

            // An empty result means DownloadFile succeeded; otherwise DoWork sent
            // "code^message^status text". For example, a general failure gives
            // "ERROR_GENERAL_EXCEPTION^^" followed by the status text, because that catch leaves
            // the message empty.
            if ((string)e.Result != "")
            {
                char delimiter = '^';
                string[] strArray = null;
                string mySEString = (string)(e.Result);

                strArray = mySEString.Split(delimiter);

                // Only a three-part result adds a line. If the message or the status text itself
                // contains '^', the split yields more parts and nothing is appended.
                if (null != strArray && strArray.Length == 3)
                {
                    string statusCode = strArray[0];         // what caller should do if the download was successful
                    string exceptionMessage = strArray[1]; // exception error message displayed
                    string statusText = strArray[2];         // popup message to be displayed, if any

                    this._StatusTextBlock = this._StatusTextBlock + "* " + statusText + "\n";
                }

                // An error result is logged and written as code 27 but does not stop processing;
                // the file check below still decides what happens next.
                logger.LogMessage("An error occurred while downloading {0} from the server. The error message returned by the worker thread was: {1} (code 27)", callerArgs.xmlFileName, e.Result.ToString(), LogLevel.Error);
                this.WriteToStatusLogFile("00 An error occurred while downloading a file from the server. (code 27)~");
            }

            // verify the file arrived
            string serverParamsFilePath = "";

            // Looks in Application.StartupPath, the same folder DoWork saved to, so a file present
            // there is parsed even when this run's download reported an error.
            string directoryPath_xml = System.Windows.Forms.Application.StartupPath;
            serverParamsFilePath = directoryPath_xml + "\\" + this.callerArgs.xmlFileName;
            if (System.IO.File.Exists(serverParamsFilePath) == true)
            {
                System.IO.FileInfo fInfoServerParams = new System.IO.FileInfo(serverParamsFilePath);
                long fileSize = fInfoServerParams.Length;

                if (fileSize == 0)
                {
                    logger.LogMessage("Error downloading {0} from the server. The file size was {1} (code 18)", callerArgs.xmlFileName, fInfoServerParams.Length, LogLevel.Error);
                    this.WriteToStatusLogFile("00 An error occurred while downloading a file from the server. (code 18)~");
                }
                else
                {
                    logger.LogMessage("{0} was successfully downloaded from the server. File size was {1}", callerArgs.xmlFileName, fileSize, LogLevel.Info);
                    bXMLFileWasDownloaded = true;
                }
            }

            logger.LogMessage("Calling ParseXMLForVersion() method...", LogLevel.Info);
            string ret = "";
            if (bXMLFileWasDownloaded == true)
            {
                // Reads the Revision node (or xmlNodeName), BuildNumber and ReleaseBuildDateTime;
                // serverXMLRevision receives the revision joined with the build number.
                ret = this.ParseXMLForVersion_wpf(serverParamsFilePath, callerArgs.xmlNodeName, out serverXMLRevision);
            }
            else
            {
                ret = "SUCCESS";
                serverXMLRevision = "99.99.99.99"; // 99.99.99.99 is a valid version
            }

            if (ret == "SUCCESS")
            {
                logger.LogMessage("ParseXMLForVersion() returned success - version in XML: {0}. Calling CompareRevisions().", serverXMLRevision, LogLevel.Info);
                this.CompareRevisions_wpf(serverXMLRevision);
            }
            else
            {
                logger.LogMessage("ParseXMLForVersion() function returned error code {0}. Setting version to 99.99.99.99 to force an update and calling CompareRevisions(). (code 19)^", ret, LogLevel.Error);

                string startupPath = System.IO.Directory.GetCurrentDirectory();
                string directoryPath = System.IO.Path.GetPathRoot(startupPath);

                this.WriteToStatusLogFile("00 An error occurred while getting the server version. This does not cause the update to fail. (code 19)~");

                // The status string this call returns is not used here.
                this.CompareRevisions_wpf("99.99.99.99");              
            }
        }

        /// <summary>
        /// Thread that downloads the XML file from the host
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void download_xml_bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread. It touches no UI, only callerArgs, the logger, the status
            // file and a read of _StatusTextBlock, and it reports back only through e.Result.
            string startupPath_xml = "";
            string localFilePathName = "";
            string urlFilePathName = "";
            string errorCodeReturned = "";

            // Only the last assignment, Application.StartupPath, takes effect, which matches the
            // folder download_xml_bgw_RunWorkerCompleted checks.
            startupPath_xml = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            startupPath_xml = System.IO.Directory.GetCurrentDirectory();
            startupPath_xml = System.Windows.Forms.Application.StartupPath;
            // The URL is the XML base URL, a slash and the file name; for example, base B and name
            // "ViewerUpdate.xml" give "B/ViewerUpdate.xml". The local copy goes next to the
            // executable and replaces any earlier file of that name.
            urlFilePathName = this.callerArgs.xmlURL + "/" + this.callerArgs.xmlFileName;
            localFilePathName = startupPath_xml + "\\" + this.callerArgs.xmlFileName;

            WebClient myWebClient = new WebClient();

            // Credentials are attached only when both the username and the password are non-empty;
            // otherwise the request is sent without them.
            if (callerArgs.username != null && callerArgs.username != "" &&
                callerArgs.password != null && callerArgs.password != "")
            {
                myWebClient.Credentials = new NetworkCredential(callerArgs.username, callerArgs.password);
            }

            string exceptionMessage = "";

            logger.LogMessage("Calling DownloadFile() on XML file: uri = {0}, file = {1}", urlFilePathName, localFilePathName, LogLevel.Info);

            try
            {
                // new Uri throws UriFormatException for a malformed address; that is not one of
                // the listed types, so it lands in the general catch.
                myWebClient.DownloadFile(new Uri(urlFilePathName), localFilePathName);
            }
            catch (ArgumentNullException argNullException) // thrown by DownloadFile()
            {
                exceptionMessage = "Exception error during xml download: ArgumentNullException: Message: " + argNullException.Message;
                logger.LogMessage(exceptionMessage, LogLevel.Error);
                errorCodeReturned = "ERROR_ARGUMENT_NULL_EXCEPTION";
            }
            catch (WebException webException) // thrown by DownloadFile()
            {
                exceptionMessage = "Exception error during xml download: WebException: Message: " + webException.Message;
                logger.LogMessage(exceptionMessage, LogLevel.Error);

                // GetBaseException returns the innermost exception, or the WebException itself
                // when there is none. A 404 is recognised only by the text "(404) Not Found" in
                // that message, and it also writes code 29 to the status file.
                Exception baseException = webException.GetBaseException();
                if (null != baseException)
                {
                    logger.LogMessage("Base Exception to Web Exception is: {0}", baseException.Message, LogLevel.Error);

                    bool resourceNotFound = baseException.Message.Contains("(404) Not Found");
                    if (resourceNotFound == true)
                    {
                        logger.LogMessage("Error: The file wasn't found on the server. (code 29)", LogLevel.Error);
                        this.WriteToStatusLogFile("01 A file was not found on the server. (code 29)~");
                    }
                }

                errorCodeReturned = "ERROR_WEB_EXCEPTION";
            }
            catch (NotSupportedException notSupportedException) // thrown by DownloadFile()
            {
                exceptionMessage = "Exception error during xml download: NotSupportedException: Message: " + notSupportedException.Message;
                logger.LogMessage(exceptionMessage, LogLevel.Error);
                errorCodeReturned = "ERROR_NOT_SUPPORTED_EXCEPTION";
            }
            catch (Exception ex)
            {
                // This catch leaves exceptionMessage empty, so the middle part of the result is
                // empty.
                logger.LogMessage("Exception error during xml download: {0}", ex.Message, LogLevel.Error);
                errorCodeReturned = "ERROR_GENERAL_EXCEPTION";
            }

            myWebClient.Dispose();

            // The result is the code, '^', the message, '^', and the current StatusTextBlock; an
            // empty string signals success to the completion handler.
            if (errorCodeReturned != "")
            {
                e.Result = errorCodeReturned + "^" + exceptionMessage + "^" + this._StatusTextBlock;
            }
            else
            {
                e.Result = errorCodeReturned; // success
            }
 
            return;
        }

        /// <summary>
        /// Parse the xml file on the box to determine its version
        /// </summary>
        /// <returns>
        /// SUCCESS if the node was found (its value is returned in nodeValue),
        ///   otherwise an error code.
        /// </returns>
        public string ParseXMLForVersion(string targetFileName, string nodeName, out string nodeValue)
        {
            // Unlike ParseXMLForVersion_wpf, this reads a single node and reports a missing node
            // as ERROR_REVISION_NOT_FOUND; nodeValue stays "*" on every failure.
            nodeValue = "*"; // default results

            if (targetFileName == null || targetFileName.Length == 0)
            {
                return "ERROR_INVALID_XML_FILE_ARGUMENT"; // nothing was passed in - error
            }

            string retCode = "";
            if (nodeName == null || nodeName == "" || nodeName.Length == 0) 
            {
                nodeName = "Revision"; // default node
            }
            
            XmlTextReader xmlReader = null;
            bool bFoundNode = false;
    
            // get the XML file
            try
            {
                xmlReader = new XmlTextReader(targetFileName);
                // With no resolver, the reader does not fetch external DTDs or entities named in
                // the file.
                xmlReader.XmlResolver = null;
            }
            catch (System.IO.FileNotFoundException ex)
            {
                logger.LogMessage("Exception error getting reader - FileNotFoundException for {0}", targetFileName, LogLevel.Error);
                this.HandleException(ex);
                retCode = "ERROR_FILE_NOT_FOUND_EXCEPTION"; // exception throw - caller should keep trying
            }
            catch (System.IO.DirectoryNotFoundException ex)
            {
                logger.LogMessage("Exception error getting reader - DirectoryNotFoundException for {0}", targetFileName, LogLevel.Error);
                this.HandleException(ex);
                retCode = "ERROR_DIRECTORY_NOT_FOUND_EXCEPTION"; // exception throw - caller should keep trying
            }
            catch (Exception ex)
            {
                logger.LogMessage("Exception error getting reader for {0}", targetFileName, LogLevel.Error);
                this.HandleException(ex);
                retCode = "ERROR_GENERAL_EXCEPTION"; // exception throw - caller should keep trying
            }

            if (retCode != "")
            {
                return retCode; // error condition
            }

            // now scan the file to get the version of the xml file
            try
            {
                // The flag is set at the first element with the wanted name and never cleared, so
                // the value is the first text node at or after that element. For example,
                // <Revision>2.1.0</Revision> gives "2.1.0", while an empty <Revision/> would take
                // the next text found later in the file.
                while (xmlReader.Read())
                {
                    switch (xmlReader.NodeType) // determine what kind of node this is
                    {
                        case XmlNodeType.Element:
                            if (xmlReader.Name == nodeName)
                            {
                                bFoundNode = true; // this is the node we're looking for - get the version
                            }
                            break;
                        case XmlNodeType.Text:
                            if (bFoundNode == true)
                            {
                                nodeValue = xmlReader.Value; // found it
                                return "SUCCESS";
                            }
                            break;
                        case XmlNodeType.Attribute:
                            break;
                        case XmlNodeType.EndElement:
                            break;
                    }
                }
            }
            catch (XmlException ex)
            {
                logger.LogMessage("Exception error whyile parsing XML file was XmlException", LogLevel.Error);
                this.HandleException(ex);
                retCode = "ERROR_XML_EXCEPTION"; // exception throw - caller should keep trying.
            }
            catch (Exception ex)
            {
                logger.LogMessage("Exception error whyile parsing XML file", LogLevel.Error);
                this.HandleException(ex);
                retCode = "ERROR_GENERAL_EXCEPTION"; // exception throw - caller should keep trying.
            }

            // An empty retCode here means the reader reached the end of the file without finding a
            // matching text node.
            if (retCode == "")
            {
                logger.LogMessage("The node {0} was not found while parsing the {1} XML file", nodeName, targetFileName, LogLevel.Error);
                retCode = "ERROR_REVISION_NOT_FOUND";
            }

            return retCode;
        }


        /// <summary>
        /// Parse the xml file from the server to determine its version
        /// </summary>
        /// <returns>
        /// SUCCESS if revision, build number and build date were found (the version is returned in revision),
        ///   otherwise an error code.
        /// </returns>
        public string ParseXMLForVersion_wpf(string targetFileName, string nodeName, out string revision)
        {
            // Each of the three ParseXML calls reads the file from the start, and the first
            // failure code is returned as is.
            revision = "**"; // default results

            if (targetFileName == null || targetFileName.Length == 0)
            {
                return "ERROR_INVALID_XML_FILE_ARGUMENT"; // nothing was passed in - error
            }

            if (nodeName == null || nodeName.Length == 0)
            {
                nodeName = "Revision"; // default node
            }

            string retCode = "";
            string revNumber = "";
            string buildNumber = "";
            string buildDateTime = "";

            retCode = ParseXML(targetFileName, nodeName, out revNumber);
            if (retCode != "SUCCESS")
            {
                return retCode; // error condition
            }
            logger.LogMessage("ParseXML returned {0} for the revision number.", revNumber, LogLevel.Info);
            
            retCode = ParseXML(targetFileName, "BuildNumber", out buildNumber);
            if (retCode != "SUCCESS")
            {
                return retCode; // error condition
            }
            logger.LogMessage("ParseXML returned {0} for the build number.", buildNumber, LogLevel.Info);

            revision = revNumber + "." + buildNumber;

            // The build date only has to exist; its value is logged and not returned.
            retCode = ParseXML(targetFileName, "ReleaseBuildDateTime", out buildDateTime);
            if (retCode != "SUCCESS")
            {
                return retCode; // error condition
            }
            logger.LogMessage("ParseXML returned {0} for the build date and time.", buildDateTime, LogLevel.Info);

            return retCode;
        }

        /// <summary>
        /// Scans the passed in xml file to determine the value of the passed-in node
        /// </summary>
        /// <param name="targetFileName"></param>
        /// <param name="nodeName"></param>
        /// <param name="nodeValue"></param>
        private string ParseXML(string targetFileName, string nodeName, out string nodeValue)
        {
            // Uses the same scan as ParseXMLForVersion, but nodeValue is empty on failure, a
            // missing node gives ERROR_NODE_NOT_FOUND, and nodeName is used as given with no
            // default.
            nodeValue = "";

            XmlTextReader xmlReader = null;
            bool bFoundNode = false;
            string retCode = "";
            
            // get the XML file
            try
            {
                xmlReader = new XmlTextReader(targetFileName);
                xmlReader.XmlResolver = null;
            }
            catch (System.IO.FileNotFoundException ex)
            {
                logger.LogMessage("Exception error while parsing XML file was FileNotFoundException.", LogLevel.Error);
                this.HandleException(ex);
                retCode = "ERROR_FILE_NOT_FOUND_EXCEPTION";
            }
            catch (System.IO.DirectoryNotFoundException ex)
            {
                logger.LogMessage("Exception error while parsing XML file was DirectoryNotFoundException.", LogLevel.Error);
                this.HandleException(ex);
                retCode = "ERROR_DIRECTORY_NOT_FOUND_EXCEPTION";
            }
            catch (Exception ex)
            {
                logger.LogMessage("Exception error while parsing XML file.", LogLevel.Error);
                this.HandleException(ex);
                retCode = "ERROR_GENERAL_EXCEPTION";
            }

            if (retCode != "")
            {
                return retCode; // error condition
            }

            // now scan the file to get the value of the node
            try
            {
                // For example, with nodeName BuildNumber and <BuildNumber>45</BuildNumber>, the
                // first text after the start tag, "45", is returned.
                while (xmlReader.Read())
                {
                    switch (xmlReader.NodeType) // determine what kind of node this is
                    {
                        case XmlNodeType.Element:
                            if (xmlReader.Name == nodeName)
                            {
                                bFoundNode = true; // this is the node we're looking for - get the value
                            }
                            break;
                        case XmlNodeType.Text:
                            if (bFoundNode == true)
                            {
                                nodeValue = xmlReader.Value;
                                return "SUCCESS"; // found it
                            }
                            break;
                        case XmlNodeType.Attribute:
                            break;
                        case XmlNodeType.EndElement:
                            break;
                    }
                }
            }
            catch (XmlException ex)
            {
                logger.LogMessage("Exception error while parsing XML file was XmlException.", LogLevel.Error);
                this.HandleException(ex);
                retCode = "ERROR_XML_EXCEPTION";
            }
            catch (Exception ex)
            {
                logger.LogMessage("Exception error while parsing XML file.", LogLevel.Error);
                this.HandleException(ex);
                retCode = "ERROR_GENERAL_EXCEPTION";
            }

            if (retCode == "")
            {
                logger.LogMessage("Error: node {0} was not found in the XML file", nodeName, LogLevel.Error);
                retCode = "ERROR_NODE_NOT_FOUND";
            }

            return retCode;
        }

        /// <summary>
        /// Get the version number of the currently-installed assembly file and compare it to that on the server
        /// </summary>
        /// <param name="serverRevision">version number found on the server</param>
        /// <returns>
        /// APP_IS_UP_TO_DATE if the installed version is the same or newer (the update program exits),
        /// otherwise the result of waiting for the target application to exit.
        /// </returns>
        public string CompareRevisions_wpf(string serverRevision)
        {
            // The installed version comes from callerArgs.currentExeVersion when the caller
            // supplied one, otherwise from the executable's file version.
            string boxVersion = "";
            string retCode = "";

            if (callerArgs.currentExeVersion == null || callerArgs.currentExeVersion == "")
            {
                // no version was passed in - get the version of the installed exe file

                string startupPath = System.IO.Directory.GetCurrentDirectory();
                string directoryPath = System.IO.Path.GetPathRoot(startupPath);
                // The executable path is the root drive of the current directory plus exePath and
                // exeFileName, the same base folder the status file uses.
                string filePath = directoryPath + callerArgs.exePath + "\\" + callerArgs.exeFileName;
                // callFromCompareVersions defaults to true here, so a missing or malformed file
                // yields 0.0.0.0.
                boxVersion = this.GetTargetFileVersion_wpf(filePath);
            }
            else
            {
                boxVersion = callerArgs.currentExeVersion;
            }

            if (boxVersion == null || boxVersion.Length < 7)
            {
                if (boxVersion != null)
                    logger.LogMessage("An invalid version string was received from GetTargetFileVersion_wpf - there weren't enough characters in the string: {0} (code 20)", boxVersion, LogLevel.Error);
                else
                    logger.LogMessage("An invalid version string was received from GetTargetFileVersion_wpf - the returned string was null. (code 20)", LogLevel.Error);

                this.WriteToStatusLogFile("00 Error getting the currently installed version number. (code 20)~");

                logger.LogMessage("Setting the thumb drive version to 0.0.0.0 to force an update from the server.", LogLevel.Error);
                boxVersion = "0.0.0.0";// 0.0.0.0 is a valid version
            }

            logger.LogMessage("Version of {0} installed on the thumb drive is {1}", callerArgs.exeFileName, boxVersion, LogLevel.Info);
            logger.LogMessage("Version of {0} found on the server is {1}", callerArgs.exeFileName, serverRevision, LogLevel.Info);

            Version serverVersion;

            try
            {
                serverVersion = Version.Parse(serverRevision);
            }
            catch (System.OverflowException ex)
            {
                serverVersion = Version.Parse("99.99.99.99");
                logger.LogMessage("ERROR: Unable to parse server version (OverflowException). Setting version to 99.99.99.99 to force an update from the server. (code 33)", LogLevel.Error);
                this.HandleException(ex);
            }
            catch (System.ArgumentNullException ex)
            {
                serverVersion = Version.Parse("99.99.99.99");
                logger.LogMessage("ERROR: Unable to parse server version (ArgumentNullException). Setting version to 99.99.99.99 to force an update from the server. (code 33)", LogLevel.Error);
                this.HandleException(ex);
            }
            catch (System.FormatException ex)
            {
                serverVersion = Version.Parse("99.99.99.99");
                logger.LogMessage("ERROR: Unable to parse server version (FormatException). Setting version to 99.99.99.99 to force an update from the server. (code 33)", LogLevel.Error);
                this.HandleException(ex);
            }
            catch (System.ArgumentOutOfRangeException ex)
            {
                serverVersion = Version.Parse("99.99.99.99");
                logger.LogMessage("ERROR: Unable to parse server version (ArgumentOutOfRangeException). Setting version to 99.99.99.99 to force an update from the server. (code 33)", LogLevel.Error);
                this.HandleException(ex);
            }
            catch (System.ArgumentException ex)
            {
                serverVersion = Version.Parse("99.99.99.99");
                logger.LogMessage("ERROR: Unable to parse server version (ArgumentException). Setting version to 99.99.99.99 to force an update from the server. (code 33)", LogLevel.Error);
                this.HandleException(ex);
            }
            catch (Exception ex)
            {
                serverVersion = Version.Parse("99.99.99.99");
                logger.LogMessage("ERROR: Unable to parse server version (Exception). Setting version to 99.99.99.99 to force an update from the server. (code 33)", LogLevel.Error);
                this.HandleException(ex);
            }

            if (serverVersion.ToString() == "99.99.99.99")
            {
                // Keeps serverXMLRevision in line with the forced version.
                this.serverXMLRevision = "99.99.99.99";
                this.WriteToStatusLogFile("00 Unable to get version from XML file. (code 33)~");
            }

            Version boxVersion2;

            try
            {
                boxVersion2 = Version.Parse(boxVersion);
            }
            catch (System.OverflowException ex)
            {
                boxVersion2 = Version.Parse("0.0.0.0");
                logger.LogMessage("ERROR: Unable to parse box version (OverflowException). Setting version to 0.0.0.0 to force an update. (code 34)", LogLevel.Error);
                this.HandleException(ex);
            }
            catch (System.ArgumentNullException ex)
            {
                boxVersion2 = Version.Parse("0.0.0.0");
                logger.LogMessage("ERROR: Unable to parse box version (ArgumentNullException). Setting version to 0.0.0.0 to force an update. (code 34)", LogLevel.Error);
                this.HandleException(ex);
            }
            catch (System.FormatException ex)
            {
                boxVersion2 = Version.Parse("0.0.0.0");
                logger.LogMessage("ERROR: Unable to parse box version (FormatException). Setting version to 0.0.0.0 to force an update. (code 34)", LogLevel.Error);
                this.HandleException(ex);
            }
            catch (System.ArgumentOutOfRangeException ex)
            {
                boxVersion2 = Version.Parse("0.0.0.0");
                logger.LogMessage("ERROR: Unable to parse box version (ArgumentOutOfRangeException). Setting version to 0.0.0.0 to force an update. (code 34)", LogLevel.Error);
                this.HandleException(ex);
            }
            catch (System.ArgumentException ex)
            {
                boxVersion2 = Version.Parse("0.0.0.0");
                logger.LogMessage("ERROR: Unable to parse box version (ArgumentException). Setting version to 0.0.0.0 to force an update. (code 34)", LogLevel.Error);
                this.HandleException(ex);
            }
            catch (Exception ex)
            {
                boxVersion2 = Version.Parse("0.0.0.0");
                logger.LogMessage("ERROR: Unable to parse box version (Exception). Setting version to 0.0.0.0 to force an update. (code 34)", LogLevel.Error);
                this.HandleException(ex);
            }

            if (boxVersion2.ToString() == "0.0.0.0")
            {
                this.WriteToStatusLogFile("00 Unable to get version from exe file. (code 34)~");
            }

            int results = 0;

            try
            {
                results = serverVersion.CompareTo(boxVersion2);
            }
            catch (Exception ex)
            {
                logger.LogMessage("ERROR: Unable to compare versions (Exception error from CompareTo). Setting version return value to 1 to force an update from the server (code 21)", LogLevel.Error);
                this.HandleException(ex);
                MyMain.compareVersionStatus = "ERROR_COMPARING_VERSIONS";
                this.WriteToStatusLogFile("00 The TelriRo Update Program encountered an error while checking for a newer verison. This does not cause the Update Program to fail. (code 21)~");
                results = 1; // force an update
            }

            if (results > 0)
            {
                this._StatusString = "A newer version is available.";
                this.OnPropertyChanged("StatusString");
                // The zip values are checked again because the update now needs them; if either is
                // missing, the process ends with code 22.
                if (callerArgs.zipPackageFileName == null || callerArgs.zipPackageFileName == "" ||
                    callerArgs.zipPackageUrl == null || callerArgs.zipPackageUrl == "")
                {
                    logger.LogMessage("Invalid zip file parameter in the Arguments object - either url or filename is null or empty (code 22)", LogLevel.Error);
                    ExitApp(22, "01 An invalid configuration parameter was used which caused the update to fail. (code 22)~");
                }

                logger.LogMessage("A newer version was found on the server. Xfer to the DownloadEXE class to download the zip file...", LogLevel.Info);
                // The DownloadEXE instance is taken from the main window, not created here.
                DownloadEXE updateEXE = mainWindow.mwd.download;

                // Hides the checking status and the Cancel button before handing over.
                this._StatusVisibility = Visibility.Hidden;
                this.OnPropertyChanged("StatusVisibility");

                this._ButtonTextVisibility = Visibility.Hidden;
                this.OnPropertyChanged("ButtonTextVisibility");

                // Third cancel checkpoint, before waiting on the target program.
                if (true == mainWindow.exitButtonClick)
                {
                    logger.LogMessage("The Cancel button was clicked.", LogLevel.Info);

                    MessageBoxResult result = System.Windows.MessageBox.Show("Stopping the update. Are you sure?", "TelriRo Update", MessageBoxButton.YesNo, MessageBoxImage.Information);
                    if (result.Equals(MessageBoxResult.Yes) == true)
                    {
                        logger.LogMessage("The user has opted to exit the Update Program.", LogLevel.Info);
                        ExitApp(10, "00 Update was cancelled by user.");
                    }
                    else
                    {
                        mainWindow.exitButtonClick = false;
                        logger.LogMessage("The user has opted to NOT exit the Update Program.", LogLevel.Info);
                    }
                }

                // Waits for the program named by exeFileName to close. Its result string is logged
                // and returned, but the caller in the completion handler ignores it.
                string waitForOriginalProgramToClose_ret = updateEXE.WaitForTargetApplicationToExit(callerArgs.exeFileName);
                if (waitForOriginalProgramToClose_ret != "SUCCESS")
                {
                    logger.LogMessage("WaitForTargetApplicationToExit() returned an error code: {0}. Exit function.", waitForOriginalProgramToClose_ret, LogLevel.Error);
                }
                else
                {
                    logger.LogMessage("WaitForTargetApplicationToExit() returned SUCCESS. Exit function.", LogLevel.Info);
                }

                return waitForOriginalProgramToClose_ret;
            }
            else
            { 
                this._StatusString = "The program is up to date.";
                this.OnPropertyChanged("StatusString");

                logger.LogMessage("The Update app found the program is up to date.", LogLevel.Info);
                // ExitApp writes the up-to-date status and ends the process with code 0.
                ExitApp(0, "02 Program is up to date");

                return "APP_IS_UP_TO_DATE";
            }
        }

        /// <summary>
        /// Write out an error message to the status file
        /// </summary>
        /// <param name="errorMsg"></param>
        public void WriteToStatusLogFile(string errorMsg)
        {
            try
            {
                // For example, a current directory on D: gives the root D:\, and the file is D:\
                // followed by exePath and \UpdateProgramStatus.txt. AppendAllText creates the file
                // when it is missing and adds no newline, so entries are separated only by the "~"
                // that ends each message. A failure is logged and swallowed.
                string startupPath = System.IO.Directory.GetCurrentDirectory();
                string drive = System.IO.Path.GetPathRoot(startupPath);

                string exePath = drive + callerArgs.exePath; // exePath (i.e. \TelriRo\Program) is relative, so add it to the root disk drive letter

                // write out the file
                string fileName = exePath + "\\UpdateProgramStatus.txt";
                System.IO.File.AppendAllText(fileName, errorMsg);
            }
            catch (Exception ex)
            {
                logger.LogMessage("An Exception Error occurred while trying to write to the error file. Message: {0}", ex.Message, LogLevel.Error);
                this.HandleException(ex);
            }
        }


        /// <summary>
        /// Called upon exit - writes the status message, copies the log file to the
        /// program folder on the drive from which the Update program was loaded, so that
        /// the caller can append to it, and exits with the given code.
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="errorFileMessage"></param>
        public void ExitApp(int errorCode, string errorFileMessage = "")
        {
            // Clears the window's displayPopUpOnExit before any other exit step.
            bool b = false;
            this.mainWindow.displayPopUpOnExit = b;

            // get the root drive of the current directory
            string startupPath = System.IO.Directory.GetCurrentDirectory();
            string directoryPath = System.IO.Path.GetPathRoot(startupPath);

            // An empty message appends nothing but still creates the status file when it does not
            // exist.
            WriteToStatusLogFile(errorFileMessage);

            logger.LogMessage("Exiting Update app.", LogLevel.Info);
            logger.LogInfoMessage(".");
            logger.LogInfoMessage(" ----------  EXITING UPDATE PROGRAM  ----------");
            logger.LogInfoMessage(".");

            // The log is copied from the current directory to the exePath folder, overwriting any
            // copy there. The copy is logged first, so the copied log includes its own copy line.
            string srcFileName = callerArgs.loggerName + ".log";
            string srcPath = startupPath;
            string destPath = directoryPath + callerArgs.exePath; // should be TelriRo Program path to caller log 

            string fullSrcFilePath = System.IO.Path.Combine(srcPath, srcFileName);
            string fullDestFilePath = System.IO.Path.Combine(destPath, srcFileName);

            logger.LogMessage("Copy log file so {0} can append to it: src = {1}, dest = {2}", callerArgs.assemblyName, fullSrcFilePath, fullDestFilePath, LogLevel.Info);

            try
            {
                // A failed copy is logged and does not stop the exit.
                System.IO.File.Copy(fullSrcFilePath, fullDestFilePath, true);
            }
            catch (Exception ex)
            {
                logger.LogMessage("An Exception Error occurred while trying to copy the log file.", LogLevel.Error);
                this.HandleException(ex);
            }

            // Environment.Exit ends the process, so callers never continue past ExitApp.
            System.Environment.Exit(errorCode);
        }


        #region "Property Change Event Code"

        /// <summary>
        /// This event is needed and invoked whenever something is written 
        /// to the textblock to be displayed on the screen.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string propertyName)
        {
            // Copies the delegate first, so a handler removed between the null check and the call
            // cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion // Property Change Event Code

        /// <summary>
        /// Log the exception details. This code is callable from any location in the program.
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="msgBoxMessage"></param>
        public void HandleException(Exception ex, string msgBoxMessage = "")
        {
            string errorMsg = "";
            string innerMsg = "";
            string stackTrace = "";
            
            // don't know where this exception was thrown, but get a stack trace so we can track it down

            StackTrace stackTrace1 = new StackTrace();

            if (stackTrace1 != null)
            {
                stackTrace = "Stack trace : " + stackTrace1.ToString();
            }

            // read this exception object and all inner exception objects it contains (if any)
            if (ex != null)
            {
                errorMsg = ex.Message;

                // nested exception - need to print these as well
                Exception inner = ex.InnerException;
                // Walks the InnerException chain to its end, adding each message after an "Inner
                // exception : " label with no separator between entries.
                while (inner != null)
                {
                    innerMsg += "Inner exception : ";
                    innerMsg += inner.Message;
                    inner = inner.InnerException;
                }
            }

            // log it
            String errorText = "Exception encountered was: " + errorMsg + "\n" + innerMsg + "\n" + stackTrace;

            // Logging is skipped when no logger exists, which is the case when the constructor
            // received a null callerArgs.
            if (logger != null)
                logger.LogMessage(errorText, LogLevel.Error);
        }
    }
}
