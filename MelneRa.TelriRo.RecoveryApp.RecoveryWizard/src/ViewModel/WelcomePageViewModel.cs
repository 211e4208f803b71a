using System;
using System.Collections.Generic;
using System.Linq;
using MelneRa.TelriRo.RecoveryApp.RecoveryWizard.Resources;
using MelneRa.TelriRo.RecoveryApp.RecoveryLibrary;
using MelneRa.TelriRo.RecoveryApp.Net;
using System.Windows.Media;
using System.Windows.Forms;
using System.Windows.Input;
using System.ComponentModel;
using MelneRa.TelriRo.RecoveryApp.RecoveryWizard.Command;
using System.Configuration;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.ViewModel
{
    public class WelcomePageViewModel : RecoveryWizardPageViewModelBase
    {
        public bool _isInternetConnectionActive;
        /// <summary>
        /// These are static, so the results are shared by all instances and overwritten by the
        /// latest run.
        /// </summary>
        private static bool _hasSpace;
        private static bool _isConnected;
        private static bool _hasLogWrite;
        private bool displayUpdatePopUp;
        private bool updateFinishedSuccessfully;
        private bool currentVersionIsUpToDate;
        private string updatePopupStr = "";

        public Action<string> AllDoneUpdateAction { get; set; }
        public Action<bool> AllDoneNetworkAction { get; set; }
        public Action<bool> AllDoneDiskAction { get; set; }
        public Action<bool> AllDoneLogAction { get; set; }
        public Action<bool> AllDoneRetDiskImageAction { get; set; }
        public Action<bool> AllDoneDriverStoreAction { get; set; }
        public Action<bool> AllDoneImageStoreAction { get; set; }

        public Action AllDoneAction { get; set; }

        private bool _alldone;
        private Recovery _recovery;
        private bool _okToDisplayNextText;

        private System.Windows.Visibility _displayNextText;

        private double _Value = 0;
        private bool _IsInProgress = false;

        /// <summary>
        /// This is the number of worker steps. The check indices in worker_DoWork assume at least
        /// 10.
        /// </summary>
        private int _Max = 10;
        private int _Min = 0;


        #region Commands

        private RelayCommand _Increment;
        private RelayCommand _IncrementBy1;
        private RelayCommand _IncrementAsBackgroundProcess;
        private RelayCommand _ResetCounter;

        #endregion

        public WelcomePageViewModel(Recovery recovery)
            : base(recovery)
        {
            try
            {
                _recovery = recovery;
                _okToDisplayNextText = false;
            }
            catch (Exception ex)
            {
                string message = "Exception trying to create the recovery object in WelcomePageViewModel() ctor. Exception error: " + ex.Message;
                MessageBox.Show(message, "Exception Error in TelriRo App", System.Windows.Forms.MessageBoxButtons.OK,
                                        System.Windows.Forms.MessageBoxIcon.Stop);
            }
        }

        public void VMLoaded()
        {
        }
        public System.Windows.Visibility DisplayNextText
        {
            get
            {
                if (_okToDisplayNextText)
                    return System.Windows.Visibility.Visible;
                else return System.Windows.Visibility.Hidden;
            }

            set
            {
                _displayNextText = value;
                OnPropertyChanged("DisplayNextText");
            }
        }

        public override string DisplayName
        {
            get { return Strings.PageDisplayName_Welcome; }
        }

        public override int Column
        {
            get { return 0; }
        }

        /// <summary>
        /// The page is valid only once AllDone is set, and this class never sets it itself.
        /// </summary>
        internal override bool IsValid()
        {
            return _alldone;
        }

        internal override bool CanMoveToPreviousPage()
        {
            return false;
        }

        internal override bool CanMoveToStartPage()
        {
            return false;
        }

        internal override bool DoMoveToStartPage()
        {
            return true;
        }

        internal override bool IsBootOrderPage()
        {
            return false;
        }

        internal override bool IsWimMapPage()
        {
            return false;
        }

        internal override bool ShowCommitButton()
        {
            return false;
        }

        internal override bool CanMoveToNextPageProceed()
        {
            return true;
        }

        /// <summary>
        /// Parses UpdateProgramStatus.txt from the current working directory, not the program
        /// folder. Entries are separated by '~'. Each entry starts with a two-character status
        /// code, and the text from index 3 on goes to the tooltip. Returns "green" if any entry has
        /// code 02 or 03, otherwise "red", including when the file is missing.
        /// </summary>
        private string CheckForUpdateErrorFile()
        {
            //did we try to update?

            if (System.IO.File.Exists("UpdateProgramStatus.txt") == true)
            {
                //check results of the attempt to update
                System.IO.StreamReader sr = new System.IO.StreamReader("UpdateProgramStatus.txt");
                string contentsOfUpdateFile = sr.ReadToEnd();
                sr.Close();
                // Dropping one trailing '~' keeps Split from yielding an empty last entry.
                if (contentsOfUpdateFile.Length > 0 && contentsOfUpdateFile[contentsOfUpdateFile.Length - 1] == '~')
                {
                    contentsOfUpdateFile = contentsOfUpdateFile.Remove(contentsOfUpdateFile.Length - 1, 1);
                }
                Char delimiter = '~';
                String[] substrings = null;
                string currentErrorCode = "";
                substrings = contentsOfUpdateFile.Split(delimiter);

                if (substrings != null && substrings.Length > 0)
                {
                    for (int i = 0; i < substrings.Length; i++)
                    {
                        currentErrorCode = substrings[i];
                        // Entries under three characters are skipped because the Substring calls
                        // below need at least three. This also drops the empty entry left by a
                        // doubled '~'.
                        if (currentErrorCode.Length < 3)
                            continue;
                        if (currentErrorCode.Substring(currentErrorCode.Length - 1, 1) == ")")
                        {
                            if (updatePopupStr == "")
                            {
                                // The two characters before a closing ')' are collected as a popup
                                // code. For example, "01 Download failed (12)" adds "12" here and
                                // puts "Download failed (12)  " in the tooltip.
                                updatePopupStr = currentErrorCode.Substring(currentErrorCode.Length - 3, 2);
                            }
                            else
                            {
                                updatePopupStr = updatePopupStr + ", " + currentErrorCode.Substring(currentErrorCode.Length - 3, 2);
                            }
                        }
                        _updateFlagToolTip = _updateFlagToolTip + currentErrorCode.Substring(3, currentErrorCode.Length - 3) + "  ";
                        if (currentErrorCode.Substring(0, 2) == "01")
                        {
                            displayUpdatePopUp = true;
                        }
                        else if (currentErrorCode.Substring(0, 2) == "02")
                        {

                            autoUpdateStr = "Software Version Is Up To Date";
                            currentVersionIsUpToDate = true;
                        }
                        else if (currentErrorCode.Substring(0, 2) == "03")
                        {
                            autoUpdateStr = "Software Updated To Latest Version";
                            updateFinishedSuccessfully = true;
                        }
                    }

                }
                // The backing field was written directly, so the change notification is raised by
                // hand.
                this.OnPropertyChanged("updateFlagToolTip");
                if (updateFinishedSuccessfully == true || currentVersionIsUpToDate == true)
                    return "green";
                else
                    return "red";

            }
            else
            {
                //see if the update was even attempted
                string currentDir = System.IO.Directory.GetCurrentDirectory();
                // A missing status file counts as a failed update only when running from this
                // folder. The comparison is lower-cased, so the case of the path does not matter.
                // The tooltip and the "red" result are set either way.
                if (currentDir.ToLower() == @"x:\program files\recovery")
                {
                    displayUpdatePopUp = true;
                    updatePopupStr = "98";  //error - flag file is missing
                }
                else
                {
                    displayUpdatePopUp = false;
                }
                _updateFlagToolTip = "Update status file is missing. (code 98)";
                this.OnPropertyChanged("updateFlagToolTip");
                return "red";
            }
        }

        private bool CheckLogExists()
        {
            bool logExists = false;
            string logFilename = "TelriRoRecovery.log";

            try
            {
                // The "logfilename" setting is given without an extension, so "Recovery" becomes
                // "Recovery.log" beside the entry executable.
                if (ConfigurationManager.AppSettings["logfilename"] != null)
                {
                    logFilename = ConfigurationManager.AppSettings["logfilename"].ToString() + ".log";
                }

                // Any exception while building the path, including a null entry assembly, makes
                // the method return false.
                string logPath = System.IO.Path.GetDirectoryName(
                                    System.Reflection.Assembly.GetEntryAssembly().Location);
                string fullpath = System.IO.Path.Combine(logPath, logFilename);

                if (System.IO.File.Exists(fullpath))
                {
                    logExists = true;
                }

            }
            catch
            {
                //some exception was made trying to construct the full path to the log
                logExists = false;
            }

            return logExists;
        }
        /// <summary>
        /// This is the same test as CheckLogExists: true only if the log file exists beside the
        /// entry executable. Nothing is written.
        /// </summary>
        private bool CheckDiskWrite()
        {
            bool writeExists = false;
            string logFilename = "TelriRoRecovery.log";

            try
            {
                if (ConfigurationManager.AppSettings["logfilename"] != null)
                {
                    logFilename = ConfigurationManager.AppSettings["logfilename"].ToString() + ".log";
                }

                string logPath = System.IO.Path.GetDirectoryName(
                                    System.Reflection.Assembly.GetEntryAssembly().Location);
                string fullpath = System.IO.Path.Combine(logPath, logFilename);

                if (System.IO.File.Exists(fullpath))
                {
                    writeExists = true;
                }

            }
            catch
            {
                //some exception was made trying to construct the full path to the log
                writeExists = false;
            }

            return writeExists;
        }

        #region Properties
        private System.Windows.Media.ImageSource _nodeImage;
        public bool AllDone
        {
            get { return _alldone; }
            set
            {
                _alldone = value;
                OnPropertyChanged("AllDone");
            }
        }

        public ImageSource NodeImage
        {
            get { return _nodeImage; }
            set
            {
                _nodeImage = value;
                base.OnPropertyChanged("NodeImage");
            }
        }

        public bool IsInProgress
        {
            get
            {
                return _IsInProgress;
            }
            set
            {
                _IsInProgress = value;
                OnPropertyChanged("IsInProgress");
                // IsNotInProgress is derived from IsInProgress, so its change is raised alongside.
                OnPropertyChanged("IsNotInProgress");
            }
        }

        public bool IsNotInProgress
        {
            get
            {
                return !IsInProgress;
            }
        }

        public int Max
        {
            get
            {
                return _Max;
            }
            set
            {
                _Max = value;
                OnPropertyChanged("Max");
            }
        }

        public int Min
        {
            get
            {
                return _Min;
            }
            set
            {
                _Min = value;
                OnPropertyChanged("Min");
            }
        }

        private string _updateFlagToolTip = "";
        public string updateFlagToolTip
        {
            get { return _updateFlagToolTip; }
            set
            {
                _updateFlagToolTip = value;
                OnPropertyChanged("updateFlagToolTip");
            }
        }

        private string _autoUpdateStr = "Automatic Update";
        public string autoUpdateStr
        {
            get { return _autoUpdateStr; }
            set
            {
                _autoUpdateStr = value;
                OnPropertyChanged("autoUpdateStr");
            }
        }

        public double Value
        {
            get
            {
                return _Value;
            }
            set
            {
                // Clamps to [Min, Max]. With the defaults, 12 is stored as 10 and -1 as 0.
                if (value <= _Max)
                {
                    if (value >= _Min)
                    {
                        _Value = value;
                    }
                    else
                    {
                        _Value = _Min;
                    }
                }
                else
                {
                    _Value = _Max;
                }
                OnPropertyChanged("Value");
            }
        }

        public ICommand IncrementBy1
        {
            get
            {
                return _IncrementBy1 ?? (_IncrementBy1 = new RelayCommand(() => Increment()));
            }
        }

        public ICommand IncrementAsForegroundProcess
        {
            get { return _Increment ?? (_Increment = new RelayCommand(() => IncrementProgressForeground())); }
        }

        public ICommand IncrementAsBackgroundProcess
        {
            get
            {
                return _IncrementAsBackgroundProcess ?? (_IncrementAsBackgroundProcess = new RelayCommand(() => IncrementProgressBackgroundWorker()));
            }
        }

        public ICommand ResetCounter
        {
            get { return _ResetCounter ?? (_ResetCounter = new RelayCommand(() => Reset())); }
        }

        #endregion

        #region PublicMethods



        public void Increment()
        {
            if (Value > _Max) Reset();
            Value = Value + 1;
        }

        /// <summary>
        /// Increments the progress bar from the current value of Value to _Max
        /// After incrementing the progress bar, the IsInProgress flag will be set to false to indicated you can run the process again
        /// This method indicates that it is running but on the main UI thread
        /// </summary>
        public void IncrementProgressForeground()
        {
            // Runs on the calling thread and blocks it for (Max - Min) × 200 ms, which is 2
            // seconds with the defaults. No checks run here.
            if (IsInProgress) return;
            Reset();
            IsInProgress = true;
            Value = 0;
            for (int i = _Min; i < _Max; i++)
            {
                Value = Value + 1;
                System.Threading.Thread.Sleep(200);
            }
            IsInProgress = false;
        }

        /// <summary>
        /// Increments the progress bar from the current value of Value to _Max
        /// After incrementing the progress bar, the IsInProgress flag will be set to false to indicated you can run the process again
        /// This method indicates that it is running but on a Background worker thread so it does not block access
        /// to the main UI threah
        /// </summary>
        public void IncrementProgressBackgroundWorker()
        {
            // This prevents a second worker from starting until RunWorkerCompleted clears the
            // flag.
            if (IsInProgress) return;
            Reset();
            IsInProgress = true;
            System.ComponentModel.BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            worker.RunWorkerAsync();
        }
        #endregion

        #region Private Methods
        private void worker_DoWork(Object sender, DoWorkEventArgs e)
        {
            // DisplayNextText's getter reads _okToDisplayNextText, not the value set here, so the
            // flag must be set before the setter raises the change.
            _okToDisplayNextText = false;
            DisplayNextText = System.Windows.Visibility.Hidden;
            // Clears the popup and tooltip results of a previous run before the update check fills
            // them again.
            updatePopupStr = "";
            displayUpdatePopUp = false;
            _updateFlagToolTip = "";

            // With the default range 0 to 9, the checks run at i = 1, 2, 3, 5, 6, 7 and 9, and
            // steps 0, 4 and 8 only advance the bar. If Max is lowered to 9 or less, the later
            // checks never run. Increment runs first, so the bar already reads i + 1 when each
            // check starts.
            for (int i = _Min; i < _Max; i++)
            {
                Increment();

                // Check the update status
                if (i == 1)
                {
                    string messagesToDisplay = CheckForUpdateErrorFile();
                    // All callback Actions run on the worker thread and must be assigned before
                    // the worker starts. Invoking a null one throws and ends the loop, skipping
                    // the remaining checks.
                    AllDoneUpdateAction.Invoke(messagesToDisplay);
                }

                // Get Network Connectivity
                if (i == 2)
                {
                    _isConnected = new NetworkConnectivity().IsInternetConnected;
                    AllDoneNetworkAction.Invoke(_isConnected);
                }

                // Write To Disk
                if (i == 3)
                {
                    _hasSpace = CheckDiskWrite();

                    AllDoneDiskAction.Invoke(_hasSpace);
                }

                // Check For Log
                if (i == 5)
                {
                    _hasLogWrite = CheckLogExists();
                    AllDoneLogAction.Invoke(_hasLogWrite);
                }

                // Check For Driver Store Access
                if (i == 6)
                {
                    bool foundDriverStore = Recovery.GetDriverStore();
                    AllDoneDriverStoreAction.Invoke(foundDriverStore);
                }

                // Check For the disk image folder
                if (i == 7)
                {
                    bool retDiskImageFound = Recovery.GetMachine();
                    AllDoneRetDiskImageAction.Invoke(retDiskImageFound);
                }

                // Check For image Storage Access
                if (i == 9)
                {
                    bool foundImageStore = Recovery.GetImageStore();
                    AllDoneImageStoreAction.Invoke(foundImageStore);
                }
            }
        }

        /// <summary>
        /// BackgroundWorker raises this on the thread that started it. When started from the UI,
        /// the message boxes below therefore run on the UI thread, after AllDoneAction.
        /// </summary>
        private void worker_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            IsInProgress = false;
            // This is set before the DisplayNextText setter so the raised change reports Visible.
            _okToDisplayNextText = true;
            DisplayNextText = System.Windows.Visibility.Visible;
            AllDoneAction.Invoke();

            if (displayUpdatePopUp == true)
            {
                // With no 02 or 03 entry, the generic message is shown without codes, so code 98
                // from a missing status file is never displayed.
                if (updateFinishedSuccessfully == false && currentVersionIsUpToDate == false)
                {
                    MessageBox.Show("An error occurred which prevented the TelriRo Recovery Application from automatically updating. Please contact support.", "TelriRo Recovery",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    if (updatePopupStr == "")
                    {
                        MessageBox.Show("An error occurred while updating to the latest version of the TelriRo Recovery Application. Please contact support.", "TelriRo Recovery",
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);

                    }
                    else
                    {
                        // Each code is two characters and several are joined with ", ", so a
                        // length above 2 means more than one code, e.g. "12, 34".
                        if (updatePopupStr.Length > 2)
                        {
                            MessageBox.Show("An error occurred while updating to the latest version of the TelriRo Recovery Application. Please contact support.\n\n(codes " + updatePopupStr + ")", "TelriRo Recovery",
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            MessageBox.Show("An error occurred while updating to the latest version of the TelriRo Recovery Application. Please contact support.\n\n(code " + updatePopupStr + ")", "TelriRo Recovery",
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }

                    }
                }
            }
        }

        private void Reset()
        {
            Value = Min;
        }

        #endregion


    }
}
