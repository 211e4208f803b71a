using System.Collections.ObjectModel;
using System.Text;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;
using MelneRa.TelriRo.RecoveryApp.RecoveryLibrary;
using MelneRa.TelriRo.RecoveryApp.RecoveryWizard.Resources;
using MelneRa.TelriRo.RecoveryApp.Tasks;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.ViewModel
{
    /// <summary>
    /// Recovery Final Page View Model Controller
    /// </summary>
    public class RecoveryFinalePageViewModel : RecoveryWizardPageViewModelBase
    {
        #region Private Members

        private Recovery _recovery;
        private ObservableCollection<SumaryData> _sumaryDataItems;
        private Visibility _dvcGriddHasData;
        private Visibility _dvcGriddoesntHaveData;
        #endregion Private Members

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="recovery">Recovery Controller</param>
        public RecoveryFinalePageViewModel(Recovery recovery)
            : base(recovery)
        {
            _recovery = recovery;
        }

        /// <summary>
        /// The back button caption - name to be used for the back button when at this page.
        /// </summary>
        public override string DisplayName
        {            
            get { return Strings.RecoveryFinalePageView_Header; }
        }
                
        public override int Column
        {
            get
            {
                return 5;
            }
        }

        /// <summary>
        /// Gets- sets the control width
        /// </summary>
        public double CtrlWidth { get; set; }

        #region public properties

        /// <summary>
        /// object containing a collection of disk info
        /// </summary>
        public ObservableCollection<DiskViewModel<uint>> DiskDrives
        { get; set; }

        /// <summary>
        /// objects containing the finale data - summary of recovery tasks to run
        /// </summary>
        public ObservableCollection<SumaryData> SumaryDataItems
        {
            get
            {
                return _sumaryDataItems;
            }
        }

        /// <summary>
        /// gets the number of errors found during recovery
        /// </summary>
        public int NumberOfErrorsEcountered
        {
            get
            {
                return _recovery.NumErrors;
            }
        }

        /// <summary>
        /// gets the number of boot devices
        /// </summary>
        public int NumBootDevices
        {
            get
            {
                return _recovery.NumBootDevices;
            }
        }

        /// <summary>
        /// sets the color to display depending upon the number of errors encountered
        /// </summary>
        public Brush ForColor
        {
            get
            {
                if (NumberOfErrorsEcountered > 0)
                {
                    // A new brush is created on every read. Red means at least one error; zero
                    // errors gives green.
                    return new SolidColorBrush(Colors.Red);
                }
                else
                {
                    return new SolidColorBrush(Colors.Green);
                }
            }
        }

        #endregion public properties

        #region helper functions

        /// <summary>
        /// determine if page is in a valid state to leave the page and go to next page in the sequence
        /// </summary>
        /// <returns></returns>
        internal override bool IsValid()
        {
            return true;
        }

        /// <summary>
        /// can user move back to the previouse page from this page 
        /// </summary>
        /// <returns></returns>
        internal override bool CanMoveToPreviousPage()
        {
            return true;
        }

        /// <summary>
        /// can user leave this page and go on to the next page - move forward to the next page in the recovery process
        /// </summary>
        /// <returns></returns>
        internal override bool CanMoveToNextPageProceed()
        {         
            // This is our last chance to call the log file client
            _recovery.SaveLogFileSomewhere(AppExitRoute.Finished);
            // This always returns true, so each call saves the log with the Finished route
            // before the page is left.
            return true;
        }

        /// <summary>
        /// can leave this page and move fowrards to the recovery starting page?
        /// for use when re-doing a recovery selection from the start
        /// </summary>
        /// <returns></returns>
        internal override bool CanMoveToStartPage()
        {            
            return true;
        }

        /// <summary>
        /// executes user moves to the starting page of the recovery application
        /// used when wanting to redo a recovery from the start of the process
        /// </summary>
        /// <returns></returns>
        internal override bool DoMoveToStartPage()
        {
            // The user is asked to confirm only when tasks exist. Cancel keeps the tasks and
            // returns false. An empty task list skips the prompt, but ClearTasks still runs.
            bool retVal = true;

            // used when wanting to redo a recovery from the start of the process
            if (_recovery.TaskList.Count > 0)
            {
                MessageBoxResult res = MessageBox.Show(
                    Strings.WimMap_MappingWarning_lose_map,
                    Strings.Warning,
                    MessageBoxButton.OKCancel);

                if (res == MessageBoxResult.OK)
                {
                    // continue - they want to toss their mapping session
                }
                else
                {
                    // stop and reject
                    retVal = false;
                    return retVal;
                }
            }
            // Tasks are cleared only after the user confirms, or when there was nothing to lose.
            _recovery.ClearTasks();
                     
            return retVal;
        }

        /// <summary>
        /// should the page show the commit button?
        /// </summary>
        /// <returns></returns>
        internal override bool ShowCommitButton()
        {
            return false;
        }

        /// <summary>
        /// is this the boot order page?
        /// </summary>
        /// <returns></returns>
        internal override bool IsBootOrderPage()
        {
            return false;
        }

        /// <summary>
        /// is this the mapping page?
        /// </summary>
        /// <returns></returns>
        internal override bool IsWimMapPage()
        {
            return false;
        }

        /// <summary>
        /// sets the task data to display on the finale page
        /// </summary>
        public void UpdateList()
        {
            //////////////////////////////////////////
            // First display ERRORS encountered
            GetErrorList();

            ////////////////////////////
            // if we found errors OUT here then display them in the UI
            if (_sumaryDataItems.Count > 0)
            {
                // out of the method we go.
                // we will display errors in the case of them being found
                return;
            }


            //////////////////////////////////////////
            //////////////////////////////////////////
            // If we made IT TO HERE
            // no Errors were identified and we are OK to display all that we will do
            if (_recovery != null)
            {
                foreach (TaskItem task in _recovery.TaskList)
                {
                    SumaryData sumaryChangeData = new SumaryData();
                    // Helpers.GetTaskString must return at least one string for a task. An empty
                    // list throws at str[0], and only the first entry names the top-level row.
                    List<string> str = Helpers.GetTaskString(task.TaskElement);

                    sumaryChangeData.Name = str[0];
                    sumaryChangeData.Subitems = new ObservableCollection<SumaryData>();
                    ////////////////////////////
                    // unroll the array that has the ongoing tasks elements
                    ////////////////////////////
                    ITask[] subTasks = task.TaskElement.GetAllTasks();

                    // One subtask can yield several strings, and each becomes its own child row
                    // under the task.
                    foreach (ITask subTask in subTasks)
                    {
                        List<string> subTaskList = Helpers.GetTaskString(subTask);
                        foreach (string strSub in subTaskList)
                        {
                            SumaryData sumaryData = new SumaryData();
                            sumaryData.Name = strSub;
                            sumaryChangeData.Subitems.Add(sumaryData);
                        }
                    }
                    _sumaryDataItems.Add(sumaryChangeData);
                }
            }
        }

        /// <summary>
        /// sets the error data to display on the finale page
        /// </summary>
        private void GetErrorList()
        {
            // The existing collection is emptied and reused, so any view still holding it
            // shows no stale rows.
            if (SumaryDataItems != null)
            {
                _sumaryDataItems.Clear();
            }
            else
            {
                _sumaryDataItems = new ObservableCollection<SumaryData>();
                OnPropertyChanged("SumaryDataItems");
            }
        
            if (_recovery != null)
            {
                foreach (TaskItem task in _recovery.TaskList)
                {
                    SumaryData sumaryChangeData = new SumaryData();
                    List<string> str = Helpers.GetTaskString(task.TaskElement);

                    sumaryChangeData.Name = str[0];
                    sumaryChangeData.Subitems = new ObservableCollection<SumaryData>();
                    ////////////////////////////
                    //unroll the array that has the ongoing tasks elements
                    ////////////////////////////
                    ITask[] subTasks = task.TaskElement.GetTasksNotAllowed();
                    StringBuilder sb = new StringBuilder();
                    // obtain all of the invalid tasks from the wim list
                    // should be none if the file is unmodified and correct
                    // place them in the summary data
                    foreach (ITask subTask in subTasks)
                    {
                        // The builder is reused for each subtask. Reasons are joined with no
                        // separator, so reasons "A" and "B" show as "AB".
                        sb.Clear();
                        ReasonNotAllowed[] reasNot = subTask.GetReasonsNotAllowed();
                        
                        foreach (ReasonNotAllowed reas in reasNot)
                        {
                            sb.Append(reas.ToString());
                        }

                        SumaryData sumaryData = new SumaryData();
                        sumaryData.Name = sb.ToString();
                        sumaryChangeData.Subitems.Add(sumaryData);
                    }
                    // A task row is added only if it has at least one disallowed subtask. That is
                    // what lets UpdateList treat Count > 0 as "errors found".
                    if (sumaryChangeData.Subitems.Count > 0)
                    {
                        _sumaryDataItems.Add(sumaryChangeData);
                    }
                }
            }

        }

        public void DealWithLogFile()
        {
            
        }

        /// <summary>
        /// gets- sets the device grid control visibly when we have data to display
        /// </summary>
        public Visibility DvcGriddHasData
        {
            get
            {
                // Only the first disk's partitions are checked. If disk 0 has no partitions, the
                // grid stays hidden even when later disks have some.
                if (DiskDrives != null && DiskDrives.Count > 0  && DiskDrives[0].PartitionVMs != null && DiskDrives[0].PartitionVMs.Count > 0)
                {
                    // we have something to show
                    return Visibility.Visible;
                }
                return Visibility.Hidden;
            }

            set
            {
                // The getter ignores the stored value. Setting this only raises the change event,
                // so bindings re-read the computed state.
                _dvcGriddHasData = value;
                OnPropertyChanged("DvcGriddHasData");
            }
        }



        /// <summary>
        /// gets-sets the device grid conttrol visibility when we have nothing to display
        /// </summary>
        public Visibility DvcGriddoesntHaveData
        {
            get
            {
                // This must stay the exact inverse of DvcGriddHasData, or both grids (or neither)
                // would show.
                if (DiskDrives != null && DiskDrives.Count > 0 && DiskDrives[0].PartitionVMs != null && DiskDrives[0].PartitionVMs.Count > 0)
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;                
            }

            set
            {
                _dvcGriddoesntHaveData = value;
                OnPropertyChanged("DvcGriddoesntHaveData");
            }
        }

        /// <summary>
        /// Create the structure of the machine volumes received from BMR
        /// </summary>
        public void BuildVMData()
        {
            try
            {
                // The wait cursor is reset in finally, so it is cleared even when an exception is
                // swallowed below.
                Mouse.OverrideCursor = Cursors.Wait;

                bool isMachMounted = Recovery.GetMachine();

                // When no machine is mounted, DiskDrives is left exactly as it was, and it is not
                // cleared.
                if (isMachMounted)
                {
                    // The existing collection is reused because DiskDrives raises no change
                    // notification. Refilling the same instance is what a bound view sees.
                    if (this.DiskDrives == null)
                    {
                        this.DiskDrives = new ObservableCollection<DiskViewModel<uint>>();
                    }
                    else if (DiskDrives != null && DiskDrives.Count > 0)
                    {
                        DiskDrives.Clear();
                    }


                    if (_recovery.Machines != null)
                    {
                        IDisk[] arrDisks = _recovery.Machines.GetDisks();
                        // Disks are numbered across the machine, while segment indexes restart at
                        // 0 for each disk.
                        uint diskSegIndex = 0;
                        foreach (IDisk disk in arrDisks)
                        {
                            IDiskSegment[] arrDiskSegments = disk.GetDiskSegments();
                            DiskViewModel<uint> diskView = new DiskViewModel<uint>(disk, diskSegIndex, CtrlWidth, arrDiskSegments.Length, _recovery);
                            uint volIndex = 0;
                            foreach (IDiskSegment diskSegemnt in arrDiskSegments)
                            {
                                DiskSegmentViewModel<uint> diskSegmentViewModel = new DiskSegmentViewModel<uint>(ref diskView, diskSegemnt, volIndex, CtrlWidth, arrDiskSegments.Length, _recovery);
                                diskView.PartitionVMs.Add(diskSegmentViewModel);
                                volIndex++;
                            }
                            this.DiskDrives.Add(diskView);
                            diskSegIndex++;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                string sMsg = "";
                string sInnerExceptMsg = "";
                string sStackTraceMsg = "";
                
                // This captures the stack at this catch block, which is BuildVMData's callers, not
                // the frames where ex was thrown. Disks added before the failure stay in
                // DiskDrives.
                System.Diagnostics.StackTrace trace = new System.Diagnostics.StackTrace();
                if (trace != null)
                {
                    sStackTraceMsg = "Stack trace : " + trace.ToString();
                }

                if (ex != null)
                {
                    sMsg = ex.Message;
                    if (ex.InnerException != null)
                    {
                        sInnerExceptMsg = "InnerException : ";
                        sInnerExceptMsg += ex.InnerException.Message;
                    }
                }

                string sExceptionText = "Exception encountered in ImageRecovery UI: " + sMsg + " " + sInnerExceptMsg + " " + sStackTraceMsg;

                // With no logger, the text goes only to the console.
                if (_recovery.logger != null)
                {
                    // Log this fatal error to VlImage log:
                    _recovery.logger.LogFatalMessage(sExceptionText);
                }
                //Log to Recovery Console window:
                Console.WriteLine(sExceptionText);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// this is to support changing the size of the grid
        /// due to the size of the application view changing
        /// view resized - recalculate the cell sizes and width
        /// </summary>
        public void RecalculateDeviceCellWidths()
        {
            // This does nothing until BuildVMData has created DiskDrives.
            if (this.DiskDrives != null)
            {
                foreach (DiskViewModel<uint> dsk in this.DiskDrives)
                {
                    foreach (DiskSegmentViewModel<uint> part in dsk.PartitionVMs)
                    {
                        part.GridWidth = this.CtrlWidth - SystemParameters.VerticalScrollBarWidth; // all cells are the same width
                        part.RectWidth = 0;   // each partition has its own rectwidth based upon ratio of total space
                    }
                }
            }
        }
        #endregion helper functions
    }

    #region other classes

    /// <summary>
    /// final page summary data for tasks that are detailed for the user
    /// </summary>
    public class SumaryData
    {
        public string Name { get; set; }
        /// <summary>
        /// This is null unless set. Top-level rows get a collection, while child rows built on this
        /// page leave it null.
        /// </summary>
        public ObservableCollection<SumaryData> Subitems { get; set; }

        public SumaryData()
        {
            
        }
    }

    #endregion other classes

}
