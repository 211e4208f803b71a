using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MelneRa.Logger;
using MelneRa.TelriRo.RecoveryApp.RecoveryLibrary;
using MelneRa.TelriRo.RecoveryApp.RecoveryWizard.Resources;
using MelneRa.TelriRo.RecoveryApp.RecoveryWizard.Command;
using MelneRa.TelriRo.RecoveryApp.PlatformAPI.WinMachine;
using MelneRa.TelriRo.RecoveryApp.Tasks;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.ViewModel
{
    /// <summary>
    /// Summary page of the wizard :: 
    ///   1. Welcome
    ///   2. Click to commit
    ///   3. Show status when done
    ///      * something went well
    ///      * something went wrong              
    /// </summary>
    public class RecoverySummaryPageViewModel : RecoveryWizardPageViewModelBase
    {
        #region Fields

        Recovery _recovery;
        private DispatcherTimer _animationTimer;
        private bool _keepCommitTextOnScreen = true;
        private bool _canmoveprevious = true;
        private bool _canmovestart = true;
        private bool _alldone = true;
        private bool _showCommit = true;
        public RecoveryWizardViewModel Parent;
        private ObservableCollection<SumaryData> _sumaryDataItems = null;
        #endregion // Fields

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public RecoverySummaryPageViewModel(Recovery recovery, RecoveryWizardViewModel parent)
            : base(recovery)
        {
            Parent = parent;
            _recovery = recovery;
            // ContextIdle priority lets progress ticks run only after the dispatcher has handled
            // input and rendering, so the animation never competes with the UI.
            _animationTimer = new DispatcherTimer(DispatcherPriority.ContextIdle);
            _animationTimer.Interval = new TimeSpan(0, 0, 0, 2);
        }
        #endregion // Constructor

        #region Public Members

        public Action AllDoneAction { get; set; }
        public override string DisplayName
        {
            get { return Strings.PageDisplayName_Summary; }
        }

        /// <summary>
        /// Value to use for setting the column span (see SimpleStyles.xaml where this value is used).
        /// </summary>
        public override int Column
        {
            get { return 3; }
        }

        public ObservableCollection<SumaryData> SumaryDataItems
        {
            get
            {
                return _sumaryDataItems;
            }
        }
        #endregion // Public Members

        #region Overrides

        internal override bool IsValid()
        {
            return _alldone;
        }

        internal override bool CanMoveToPreviousPage()
        {
            return _canmoveprevious;
        }

        internal override bool CanMoveToStartPage()
        {
            return _canmovestart;
        }

        internal override bool DoMoveToStartPage()
        {
            bool returnValue = true;

            // With no queued tasks there is nothing to lose, so the restart goes ahead without
            // asking.
            if (_recovery.TaskList.Count > 0)
            {
                MessageBoxResult result;

                // _showCommit is false only after a commit has finished, so the warning text tells
                // apart undoing applied changes from dropping unsaved mappings.
                if (!_showCommit)
                {
                    result = MessageBox.Show("You have already commited changes, Are you sure you wish to restart?", Strings.Warning, System.Windows.MessageBoxButton.OKCancel);
                }
                else
                {
                    result = MessageBox.Show("You will lose any mappings you made. Are you sure?", Strings.Warning, System.Windows.MessageBoxButton.OKCancel);
                }

                // Anything other than OK, including closing the dialog, cancels the restart and
                // leaves the task list intact.
                if (result != MessageBoxResult.OK)
                {
                    returnValue = false;
                    return returnValue;
                }
            }

            // Tasks are cleared only once the restart is confirmed or there was nothing to
            // confirm.
            _recovery.ClearTasks();

            return returnValue;
        }

        internal override bool CanMoveToNextPageProceed()
        {

            bool returnValue = true;

            // Commit runs only while the commit button is showing; after a finished run
            // _showCommit is false, so pressing Next again does not reapply the tasks.
            if (_showCommit)
            {
                _recovery.CommitInProgress = true;
                _keepCommitTextOnScreen = false;
                // The getter reads only _keepCommitTextOnScreen, so that flag, which is cleared
                // first, is what hides the text; this assignment raises the change notification.
                DisplayCommitText = Visibility.Hidden;
                IncrementAsBackgroundProcess.Execute(null);

            }
            return returnValue;
        }
        internal override bool ShowCommitButton()
        {
            return _showCommit;
        }

        internal override bool IsBootOrderPage()
        {
            return false;
        }

        internal override bool IsWimMapPage()
        {
            return false;
        }
        #region Error Results
        public int NumberOfErrorsEcountered
        {
            get { return _recovery.NumErrors; }
        }

        public string CommitCompletedMessage
        {
            get
            {
                if (_recovery.NumErrors == 0)
                {
                    return "TelriRo Restore successfully completed.";
                }
                else
                {
                    return "TelriRo Restore encountered an error.";
                }
            }
        }

        public Brush CommitCompletedMessageColor
        {
            get
            {
                if (_recovery.NumErrors == 0)
                {
                    return new SolidColorBrush(Colors.Green);
                }
                else
                {
                    return new SolidColorBrush(Colors.Red);
                }
            }
        }

        public Visibility redXImageVisibility
        {
            // Exactly one of the two icons is visible at any time, both decided by whether
            // NumErrors is zero.
            get { return _recovery.NumErrors == 0 ? Visibility.Hidden : Visibility.Visible; }
        }
        public Visibility greenCheckImageVisibility
        {
            get { return _recovery.NumErrors == 0 ? Visibility.Visible : Visibility.Hidden; }
        }

        public Brush ForColor
        {
            get { return _recovery.NumErrors > 0 ? new SolidColorBrush(Colors.Red) : new SolidColorBrush(Colors.Green); }
        }
        #endregion
        #endregion // Overrides

        #region Data

        private Visibility _displayCommitText;
        public Visibility DisplayCommitText
        {
            get
            {
                if (_keepCommitTextOnScreen)
                {
                    return Visibility.Visible;
                }
                return Visibility.Hidden;
            }
            set
            {
                _displayCommitText = value;
                OnPropertyChanged("DisplayCommitText");
            }
        }

        private Boolean _preCommitPanel = true;
        public Boolean AllDone
        {
            get
            {
                return _alldone;
            }
            set
            {
                _alldone = value;
                OnPropertyChanged("AllDone");

            }
        }

        private bool _IsInProgress;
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
                OnPropertyChanged("IsNotInProgress");
                OnPropertyChanged("IsSpinnerVisible");
            }
        }

        public bool IsNotInProgress
        {
            get
            {
                return !IsInProgress;
            }
        }

        public Visibility IsSpinnerVisible
        {
            get
            {
                if (_IsInProgress)
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
        }


        private Visibility _showCommitPanel;
        public Visibility ShowCommitPanel
        {
            get
            {
                if (!_preCommitPanel)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set
            {
                _showCommitPanel = value;
                OnPropertyChanged("ShowCommitPanel");
                OnPropertyChanged("ShowStatusPanel");
            }
        }

        public Visibility ShowStatusPanel
        {
            get
            {
                if (!_preCommitPanel)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
            set
            {
                _showCommitPanel = value;
                OnPropertyChanged("ShowCommitPanel");
                OnPropertyChanged("ShowStatusPanel");
            }
        }
        #endregion
        #region Process Data
        ///<summary>
        /// This is max. 
        /// </summary>
        private int _Max = 30;
        ///<summary>
        /// This is max. 
        /// </summary>
        public int Max
        {
            set
            {
                _Max = value;
                OnPropertyChanged("Max");
            }
            get
            {
                return _Max;
            }
        }

        private int _Min = 0;
        ///<summary>
        /// This is min.
        /// </summary>
        public int Min
        {
            set
            {

                _Min = value;
                OnPropertyChanged("Min");
            }
            get
            {
                return _Min;
            }
        }
        /// <summary>
        /// This is the value of progress.
        /// </summary>
        private double _Value;
        /// <summary>
        /// This is the value of progress.
        /// </summary>
        public double Value
        {
            set
            {
                // Out-of-range values are not clamped to the nearest bound: anything above Max
                // snaps back to Min, so a bar that overshoots restarts from zero instead of
                // sticking at full. Example with Min 0 and Max 30: setting 31 gives 0, setting -1
                // gives 0, setting 30 keeps 30.
                if (value <= _Max)
                {
                    if (value >= _Min)
                        _Value = value;
                    else
                        _Value = _Min;
                }
                else
                {
                    _Value = _Min;
                }
                OnPropertyChanged("Value");
            }
            get
            {
                return _Value;
            }
        }
        #endregion
        #region Commands

        /// <summary>
        /// Increments the progress by 1.
        /// This is a Command. Can be bound to a button.
        /// </summary>
        private RelayCommand _IncrementBy1;
        /// <summary>
        /// Increments the progress by 1.
        /// This is a Command. Can be bound to a button.
        /// </summary>
        public ICommand IncrementBy1
        {
            get
            {
                if (_IncrementBy1 == null)
                    _IncrementBy1 = new RelayCommand(() => Increment());

                return _IncrementBy1;
            }
        }
        /// <summary>
        /// Increments progress on UI thread.
        /// </summary>
        private RelayCommand _Increment;

        /// <summary>
        /// Increments progress on UI thread.
        /// </summary>
        public ICommand IncrementAsForegroundProcess
        {
            get
            {
                if (_Increment == null)
                    _Increment = new RelayCommand(() => IncrementProgressForeground());

                return _Increment;
            }
        }

        /// <summary>
        /// Increments progress using a background worker thread.
        /// </summary>
        private RelayCommand _IncrementAsBackgroundProcess;
        /// <summary>
        /// Increments progress using a background worker thread.
        /// </summary>
        public ICommand IncrementAsBackgroundProcess
        {
            get
            {
                if (_IncrementAsBackgroundProcess == null)
                    _IncrementAsBackgroundProcess = new RelayCommand(() => IncrementProgressBackgroundWorker());
                return _IncrementAsBackgroundProcess;
            }
        }


        /// <summary>
        /// Resets the progress.
        /// </summary>
        private RelayCommand _ResetCounter;
        /// <summary>
        /// Resets the progress.
        /// This is a Command. Can be bound to a button.
        /// </summary>
        public ICommand ResetCounter
        {
            get
            {
                if (_ResetCounter == null)
                    _ResetCounter = new RelayCommand(() => Reset());

                return _ResetCounter;
            }
        }
        #endregion

        #region Data Processing
        /// <summary>
        /// Increases the value by one. 
        /// </summary>
        public void Increment()
        {
            // Value can never exceed Max through the setter, so this reset never fires; wrapping
            // at the top happens in the setter instead.
            if (Value > _Max)
                Reset();
            Value += 1;
        }
        /// <summary>
        /// I do the processing of increment in foreground i.e on UI thread.
        /// During this, the UI doesn't show progress.
        /// </summary>
        public void IncrementProgressForeground()
        {
            //UI is still in progress.
            if (IsInProgress)
                return;
            else
                Reset();
            // This runs on the calling thread with a 200 ms sleep per step, so on the UI thread
            // Max steps block the UI for about 6 seconds when Max is 30, with no redraw in
            // between.
            IsInProgress = true;
            Value = 0;
            for (int i = _Min; i < _Max; i++)
            {
                Value += 1;
                Thread.Sleep(200);
            }
            IsInProgress = false;
        }
        /// <summary>
        /// I do the processing of increment in background and let UI thread update 
        /// the progress bar.
        /// </summary>
        public void IncrementProgressBackgroundWorker()
        {
            Recovery.logger.LogMessage("UI: IncrementProgressBackgroundWorker(): Start of function. This method will start the worker thread for the commits.",
                LogLevel.DEBUG);

            //UI is still in progress.
            if (IsInProgress)
                return;
            else
                Reset();
            IsInProgress = true;
            // These flags are cleared together and restored together in worker_RunWorkerCompleted,
            // so the page reports not done for the whole commit.
            _canmovestart = false;
            _alldone = false;
            BackgroundWorker bw = new BackgroundWorker();
            Start(); //UI

            // Set up the Background Worker Events
            bw.DoWork += new DoWorkEventHandler(worker_DoWork);

            // Metadata -- reports the background worker progress
            bw.WorkerReportsProgress = true;
            bw.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);

            // Metadata -- indicates the background worker is finished
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

            // Run the background worker
            bw.RunWorkerAsync();

        }

        // This is where all the work is done--similar to a main method (executed by the background thread; isn't performed on the UI)
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            Recovery.logger.LogMessage("UI: worker_DoWork(): Go thru task list and do Commit for each task...",
                LogLevel.DEBUG);

            // This is where the real work is being performed--commiting all tasks to platformAPI and actually going out to disk and rewriting images...
            if (_recovery != null)
            {
                // create a platformAPI object; this object will be used in the calls to the 
                // platformAPI; it is being passed into the tasks we are instructing to commit
                PlatformAPI.WinMachine.PlatformAPI api = new PlatformAPI.WinMachine.PlatformAPI();

                // Holds the result of the last commit attempt; a task that throws leaves the
                // previous value in place, but an error is counted in either case.
                TaskState currentTaskState = TaskState.Failed; //Task State for the batch of tasks belonging to a given task element

                foreach (TaskItem task in _recovery.TaskList)
                {
                    // notify our UI to increment the progress bar
                    Value += 1;

                    // Call Commit on each task.
                    try
                    {
                        string tasktype = (task.Tasktype).ToString();
                        TaskState curState = task.TaskElement.CurrentState;
                        string taskElementOutput = task.TaskElement.ToString();

                        string msgstringCommit1 = String.Concat(
                                  "UI: Summary screen is about call commit! Task Element = ", taskElementOutput,
                                  "\nTask Type = ", tasktype, ", Task State = ", curState);

                        Recovery.logger.LogMessage(msgstringCommit1,
                            MelneRa.Logger.LogLevel.DEBUG);

                        // Overall Commit of batch of tasks for given task element.
                        currentTaskState = task.TaskElement.Commit(api);
                        string msgstringCommit = "UI: Summary screen returned from call to commit - task state is " + currentTaskState;

                        Recovery.logger.LogMessage(msgstringCommit,
                               MelneRa.Logger.LogLevel.DEBUG);

                        // Every failed commit adds one to NumErrors, and so does every exception
                        // below, so the count equals the number of task elements that did not
                        // succeed. The completion message, colours and icons all key off whether
                        // it is zero.
                        if (currentTaskState == TaskState.Failed)
                        {
                            // We have an error to report back on the completion of all tasks
                            _recovery.NumErrors = _recovery.NumErrors + 1;

                            Recovery.logger.LogMessage("UI: Commit Error: Commit Task State is Failed. NumErrors = {0}", _recovery.NumErrors,
                                         MelneRa.Logger.LogLevel.WARN);
                            // We will process error results and dispaly them in GetErrorList() and UpdateList()
                        }

                    }
                    catch (Exception ex)
                    {
                        _recovery.NumErrors = _recovery.NumErrors + 1;
                        Recovery.logger.LogMessage("UI: Commit Error: The platform code threw an exception during the commit. NumErrors = {0}", _recovery.NumErrors,
                                         MelneRa.Logger.LogLevel.WARN);

                        // Shows a message box from the worker thread, and the loop waits until the
                        // user dismisses it.
                        HandleException(ex, "An exception error occurred while committing tasks to the Recovery Machine.");
                    }
                }
            }
        }

        private void Start()
        {
            //Show the user something is happening:
            Mouse.OverrideCursor = Cursors.Wait;
            _animationTimer.Tick += HandleAnimationTick;
            _animationTimer.Start();

        }
        private void Stop()
        {
            //Stop animator
            _animationTimer.Stop();
            //Set cursor back to normal
            Mouse.OverrideCursor = Cursors.Arrow;
            _animationTimer.Tick -= HandleAnimationTick;
        }

        private void HandleAnimationTick(object sender, EventArgs e)
        {
            // The timer ticks every two seconds during the commit and keeps the bar moving between
            // slow task commits; because overshooting Max wraps Value back to Min, a long commit
            // makes the bar cycle.
            Value += 1;
        }
        void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            Value += 1;
        }

        /// <summary>
        /// I am the callback for the background thread.
        /// </summary>
        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Recovery.logger.LogMessage("UI: worker_RunWorkerCompleted(): Finished with commits.",
                LogLevel.DEBUG);

            // For error handling of tasks and their batches of tasks 
            OnPropertyChanged("ForColor");
            OnPropertyChanged("NumberOfErrorsEcountered");
            OnPropertyChanged("CommitCompletedMessage");
            OnPropertyChanged("CommitCompletedMessageColor");
            OnPropertyChanged("redXImageVisibility");
            OnPropertyChanged("greenCheckImageVisibility");

            // Forces the bar to full at completion, because the per-task and timer increments
            // rarely land exactly on Max; the Value setter accepts Max itself since its bound is
            // inclusive.
            Value = Max;

            // Get any errors during commits
            GetErrorList();

            // Reached only after GetErrorList has replaced the collection, so the field is never
            // null here.
            if (_sumaryDataItems.Count <= 0)
            {
                // UpdateList resets _showCommit to true, but the assignment just below sets it
                // back to false, so the commit button stays hidden after a run.
                UpdateList();
            }

            _showCommit = false;
            _canmovestart = true;
            IsInProgress = false;
            // The commit and status panel getters read only _preCommitPanel; the two setter calls
            // that follow serve to raise change notifications for both panels.
            _preCommitPanel = false;
            _alldone = true;
            ShowCommitPanel = Visibility.Collapsed;
            ShowStatusPanel = Visibility.Visible;
            // Stop restores the cursor and unhooks the tick handler, so a later Start does not
            // attach HandleAnimationTick twice.
            Stop(); //UI
            // Throws a NullReferenceException if the owner never assigned AllDoneAction.
            AllDoneAction.Invoke();
        }

        private void Reset()
        {
            Value = Min;
        }
        #endregion
        #region Update List for UI
        /// <summary>
        /// I get status of tasks and display on UI
        /// </summary>
        public void UpdateList()
        {
            try
            {
                Recovery.logger.LogMessage("UI: UpdateList(): Start of function. " +
                "Go thru task list to get status of executed tasks to display on UI.",
                LogLevel.DEBUG);

                this._showCommit = true;
                this._canmovestart = true;
                this._canmoveprevious = true;
                this.IsInProgress = false;
                this._alldone = true;
                if (this.SumaryDataItems != null)
                {
                    _sumaryDataItems.Clear();
                }
                // Replaces the collection object rather than refilling it, and raises a change
                // notification for SumaryDataItems so bindings pick up the new instance.
                _sumaryDataItems = new ObservableCollection<SumaryData>();
                OnPropertyChanged("SumaryDataItems");

                if (_recovery != null)
                {
                    foreach (TaskItem task in _recovery.TaskList)
                    {
                        SumaryData sumaryData = new SumaryData();
                        List<String> strings = Helpers.GetTaskString(task.TaskElement);
                        // Uses only the first string describing the element as the row title;
                        // GetTaskString has to return at least one entry or the catch below
                        // handles the exception.
                        sumaryData.Name = (strings[0]);
                        sumaryData.Subitems = new ObservableCollection<SumaryData>();
                        ITask[] theTasks = task.TaskElement.GetAllTasks();

                        foreach (ITask innerTask in theTasks)
                        {
                            List<String> strings2 = Helpers.GetTaskString(innerTask);

                            foreach (String theString in strings2)
                            {
                                SumaryData sumaryData2 = new SumaryData();
                                sumaryData2.Name = (theString);

                                sumaryData.Subitems.Add(sumaryData2);
                            }
                        }
                        _sumaryDataItems.Add(sumaryData);
                    }
                }

                Recovery.logger.LogMessage("UI: UpdateList(): Exiting function.",
                    LogLevel.DEBUG);
            }
            catch (Exception ex)
            {
                Recovery.logger.LogMessage("UI: Exception error in UI in UpdateList(): Error was: {0}", ex.Message,
                                MelneRa.Logger.LogLevel.ERROR);

                HandleException(ex, "Exception error while getting the results of the commit operation to display on the UI.");
            }
        }
        #endregion
        #region Get List of Error Tasks

        /// <summary>
        /// I get list of errorred tasks and display on UI
        /// </summary>
        private void GetErrorList()
        {
            try
            {
                Recovery.logger.LogMessage("UI: GetErrorList(): Start of function. Go thru task list to get any errors from executed tasks to display on UI.",
                    LogLevel.DEBUG);

                if (this.SumaryDataItems != null)
                {
                    _sumaryDataItems.Clear();
                }
                _sumaryDataItems = new ObservableCollection<SumaryData>();
                OnPropertyChanged("SumaryDataItems");

                if (_recovery != null)
                {
                    foreach (TaskItem task in _recovery.TaskList)
                    {
                        SumaryData sumaryData = new SumaryData();
                        List<String> strings = Helpers.GetTaskString(task.TaskElement);
                        sumaryData.Name = (strings[0]); // Task (aka Task Element) description
                        sumaryData.Subitems = new ObservableCollection<SumaryData>();

                        // Get error list off of tasks
                        ITask[] theTasks = task.TaskElement.GetTasksNotAllowed();
                        foreach (ITask innerTask in theTasks)
                        {
                            StringBuilder strBld = new StringBuilder();
                            ReasonNotAllowed[] theReasons = innerTask.GetReasonsNotAllowed(); //Note errors can only occur at the batch level
                            foreach (ReasonNotAllowed theReason in theReasons)
                            {
                                // Reasons are joined with no separator into a single sub-item line
                                // per rejected task.
                                strBld.Append(theReason.ToString());
                            }
                            SumaryData sumaryData2 = new SumaryData();
                            sumaryData2.Name = (strBld.ToString());
                            sumaryData.Subitems.Add(sumaryData2);

                        }
                        // Task elements with no rejected tasks are left out, so the list contains
                        // only elements that have errors.
                        if (sumaryData.Subitems.Count > 0)
                        {
                            _sumaryDataItems.Add(sumaryData);
                        }
                    }

                }

                Recovery.logger.LogMessage("UI: GetErrorList(): Exiting function.",
                    LogLevel.DEBUG);
            }
            catch (Exception ex)
            {
                Recovery.logger.LogMessage("UI: Exception error in UI in GetErrorList(): Error was: {0}", ex.Message,
                                MelneRa.Logger.LogLevel.ERROR);

                HandleException(ex, "Exception error while checking results of the commit operation to display on the UI.");
            }
        }

        #endregion

        #region Exception handling

        /// <summary>
        /// This is the generic exception handler for the methods in this class.
        /// </summary>

        private void HandleException(Exception ex, string msgBoxMessage)
        {
            string outputMessage = "";
            string innerExceptionForMsgOutput = "";
            string stackTraceBucket = "";

            // Captures the current call stack here rather than the exception's own trace, so the
            // log shows where HandleException was called from.
            StackTrace theTrace = new StackTrace(); //Get stack trace (the method call history)
            if (theTrace != null)
                stackTraceBucket = "Stack trace : " + theTrace.ToString();
            if (ex != null)
            {
                outputMessage = ex.Message;
                Exception innerEx = ex.InnerException;
                // Walks the entire chain of inner exceptions so that nested causes from the
                // platform calls are logged along with the outer message.
                while (innerEx != null)
                {
                    innerExceptionForMsgOutput += " Inner exception : ";
                    innerExceptionForMsgOutput += innerEx.Message;
                    innerEx = innerEx.InnerException;
                }
            }

            string msgstring = "UI: Exception encountered in UI on summary page: " + outputMessage + " " + innerExceptionForMsgOutput + " " + stackTraceBucket;
            _recovery.logger.LogMessage(msgstring, LogLevel.ERROR);
            System.Console.WriteLine(msgstring);

            // A null or empty message logs the error without showing a dialog.
            if (msgBoxMessage != null && msgBoxMessage.Length > 0)
                MessageBox.Show(msgBoxMessage, "Exception Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        #endregion
    }
}
