/*
 * Drives the wizard page where backup image volumes are mapped onto the segments, partitions and
 * volumes of the recovery machine's disks. BuildVMData rebuilds the image profile view models from
 * _recovery.Wims and the disk and segment view models from _recovery.Machines, and reconnects
 * mapped segments to their image volume view models by scanning the task list. When the user picks
 * an image, RecalculateDeviceCellBackgrounds creates a trial task for every segment and colours
 * each cell from the result of Try. AssignImageToVolume then runs Confirm and Do on that stored
 * task, records it with AddTask and reloads. DeletePartition and DoUndo work through the same task
 * list, and each change re-raises the CanMap, CanDelete and CanUndo flags that the buttons bind
 * to.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using MelneRa.Logger;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;
using MelneRa.TelriRo.RecoveryApp.RecoveryLibrary;
using MelneRa.TelriRo.RecoveryApp.RecoveryWizard.Resources;
using MelneRa.TelriRo.RecoveryApp.RecoveryWizard.View;
using MelneRa.TelriRo.RecoveryApp.Tasks;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.ViewModel
{
    /// <summary>
    /// Page view model for the image mapping step. The disk collection is stored on the parent
    /// wizard, and the selected border and selected image row are kept here so that the map, delete
    /// and undo commands act on the user's current choice.
    /// </summary>
    public class RecoveryWimMapPageViewModel : RecoveryWizardPageViewModelBase
    {
        /// <summary>
        /// Backing field for NodeImage. Nothing else in this class reads it.
        /// </summary>
        private ImageSource _dragAdornerSource;
        private Recovery _recovery;
        /// <summary>
        /// The owning wizard. It holds the DiskDrives collection this page reads and writes, and
        /// CurrentPageIndex, which LoadVMData and BuildVMData check.
        /// </summary>
        private RecoveryWizardViewModel parent;
        /// <summary>
        /// Set by AssignImageToVolume from the hosting window's ActualHeight and handed back
        /// through DeletePartition's out parameter. It stays 0 until a mapping attempt has found
        /// the window.
        /// </summary>
        public double recoveryWindowHeight;
        
        /// <summary>
        /// These four fields are written by the matching setters but never read. The getters always
        /// compute visibility from the data, so assigning any value only makes the binding read the
        /// computed result again.
        /// </summary>
        private Visibility _wimgridHasData;
        private Visibility _wimGriddoesntHaveData;
        private Visibility _dvcGriddHasData;
        private Visibility _dvcGriddoesntHaveData;
        /// <summary>
        /// The border of the segment cell the user last selected or mapped. CanMap, CanDelete,
        /// DoMap and DeletePartition all read it. Set it through prevBorder so that the CanMap and
        /// CanDelete notifications fire.
        /// </summary>
        private SegmentBorder _prevBorder;
        /// <summary>
        /// The image volume row currently chosen in the image grid. It is assigned through
        /// SelectedWimVolume and later passed to AddTask as the task's image volume.
        /// </summary>
        private ImageVolumeViewModel _selectedObj = null;
        /// <summary>
        /// Remembers the last selected row so its IsSelected flag can be cleared when another row
        /// is chosen.
        /// </summary>
        public ImageVolumeViewModel prevRow;
        /// <summary>
        /// Returned by IsValid. It becomes true when the task list has entries at load time, after
        /// a successful mapping, or when the user refuses to go back. It becomes false when tasks
        /// are cleared or when an undo empties the list.
        /// </summary>
        private bool _isReady;

        /// <summary>
        /// Records which kind of remove task DeletePartition created, so that the failure dialog
        /// and the exception message name a partition or a volume.
        /// </summary>
        private enum deleteTaskType { Unknown, Partition, Volume };

        #region AllDoneView 

        // Delegates to call logic in AllDone

        public Action<bool> AllDoneViewAction { get; set; }

        #endregion

        /// <summary>
        /// The base class receives the same Recovery instance. _isReady stays false until
        /// LoadVMData looks at the task list or a mapping succeeds.
        /// </summary>
        public RecoveryWimMapPageViewModel(Recovery recovery, RecoveryWizardViewModel parentWizard) : base(recovery)
        {
            parent = parentWizard;
            _isReady = false;
            _recovery = recovery;
            this.IsNodeExpanded = true; 
        }

        /// <summary>
        /// Visible only when the first profile's first protected machine has at least one volume.
        /// Later profiles and machines are not checked, so data that exists only in a second
        /// profile still gives Hidden.
        /// </summary>
        public Visibility WimGridHasData
        {
            get
            {
                // Each null or count test runs before the indexer that follows it, so the chain
                // stops at the first missing level and never indexes into an empty list.
                if (_recovery != null && _recovery.Wims != null 
                    && _recovery.Wims.Profiles != null 
                    && _recovery.Wims.Profiles.Count > 0
                    && _recovery.Wims.Profiles[0].ProtectedMachines != null
                    && _recovery.Wims.Profiles[0].ProtectedMachines.Count > 0
                    && _recovery.Wims.Profiles[0].ProtectedMachines[0].Volumes != null
                    && _recovery.Wims.Profiles[0].ProtectedMachines[0].Volumes.Count > 0)
                {
                    return Visibility.Visible;
                }
                return Visibility.Hidden;
            }
            set
            {
                _wimgridHasData = value;
                OnPropertyChanged("WimGridHasData");
            }
        }

        /// <summary>
        /// Exact inverse of WimGridHasData, built from the same condition, so exactly one of the
        /// two grid placeholders is visible at any time.
        /// </summary>
        public Visibility WimGriddoesntHaveData
        {
            get
            {
                if (_recovery != null && _recovery.Wims != null
                    && _recovery.Wims.Profiles != null
                    && _recovery.Wims.Profiles.Count > 0
                    && _recovery.Wims.Profiles[0].ProtectedMachines != null
                    && _recovery.Wims.Profiles[0].ProtectedMachines.Count > 0
                    && _recovery.Wims.Profiles[0].ProtectedMachines[0].Volumes != null
                    && _recovery.Wims.Profiles[0].ProtectedMachines[0].Volumes.Count > 0)
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
            set
            {
                _wimGriddoesntHaveData = value;
                OnPropertyChanged("WimGriddoesntHaveData");
            }
        }

        /// <summary>
        /// Looks only at DiskDrives[0]. For example, if the first disk has zero segments and the
        /// second has three, the result is still Hidden.
        /// </summary>
        public Visibility DvcGriddHasData
        {
            get
            {
                if (DiskDrives != null
                    && DiskDrives.Count > 0
                    && DiskDrives[0].PartitionVMs != null
                    && DiskDrives[0].PartitionVMs.Count > 0)
                {
                    return Visibility.Visible;
                }
                return Visibility.Hidden;
            }
            set
            {
                _dvcGriddHasData = value;
                OnPropertyChanged("DvcGriddHasData");
            }
        }

        /// <summary>
        /// Inverse of DvcGriddHasData, built from the same first-disk test.
        /// </summary>
        public Visibility DvcGriddoesntHaveData
        {
            get
            {
                if (DiskDrives != null
                    && DiskDrives.Count > 0
                    && DiskDrives[0].PartitionVMs != null
                    && DiskDrives[0].PartitionVMs.Count > 0)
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
        /// False as soon as the task list holds any task of type Application, meaning an image has
        /// been mapped. Delete tasks are recorded with type VM, so they do not block adding a
        /// location. AssignImageToVolume and DoUndo raise its change notification.
        /// </summary>
        public bool CanAddLocation
        {
            get
            {
                if (_recovery.TaskList != null
                    && _recovery.TaskList.Count > 0)
                {
                    if (HasMappedTask()) return false;
                }
                return true;
            }
        }

        #region Misc methods for Tasks

        // Method gets an existing task from the TaskList, if any exists; checks if it's a TaskApplyWim; if true, returns true or false.
        private bool HasMappedTask() 
        {
            // Walks the entire list without stopping early. The result is true if any item is an
            // Application task, regardless of how many such items there are.
            bool retVal = false;

            if (_recovery.TaskList != null && _recovery.TaskList.Count > 0)
            {
                foreach (TaskItem item in _recovery.TaskList)
                {
                    if (item.Tasktype == VMTaskType.Application)
                    { retVal = true; }
                }
            }
            return retVal;
        }

        #endregion

        // --------------------------------------------

        #region Text Strings for ViewModel
        // Strings used in the VM; these are declared in the VM rather than the XAML, Because they
        // are bound
        // They are not driven by UI Culture. Their values change, depending on the
        // data that is loaded, and requires Code-Behind to calculate the value.

        public string deviceString
        {
            get
            {
                // Uses the target machine's name when it is non-empty. Otherwise the label falls
                // back to the plain devices text. The name is appended directly after the
                // localized prefix with no separator added here.
                string devicetext=(_recovery != null && _recovery.Machines != null && this._recovery.Machines.Name != null && this._recovery.Machines.Name.Length > 0) ? _recovery.Machines.Name : "";
                if(devicetext.Length==0) return Strings.WimMap_Devices;
                return Strings.WimMap_Devices_On + devicetext;
            }
        }

        #endregion

        // --------------------------------------------

        #region AssignImageToVolume and DeletePartition - for use with reset button

        public bool CanUndo
        {
            get
            {
                // True for any non-empty task list, whether the entries are apply tasks or delete
                // tasks, because DoUndo undoes whichever task was recorded last.
                bool retval = false;
                if (_recovery.TaskList != null && _recovery.TaskList.Count > 0)
                {
                    retval = true; 
                }
                return retval;
            }

            // The assigned value is ignored. Setting the property only tells bindings to read the
            // getter again.
            set 
            {
                OnPropertyChanged("CanUndo");
            }
        }


        public bool CanMap
        {
            get
            {
                // Mapping needs a selected image row, a selected cell and a segment that is not
                // already mapped and not red. A yellow (NeedsConfirmation) cell still allows the
                // button because AssignImageToVolume asks the user before mapping it.
                bool retval = false;
                if (_selectedObj != null
                    && _selectedObj.IsSelected
                    && _prevBorder != null
                    && _prevBorder.bIsSelected)
                {
                    // The border's DataContext must be a segment view model. Any other context
                    // leaves the button disabled.
                    DiskSegmentViewModel<uint> dsvm = _prevBorder.DataContext as DiskSegmentViewModel<uint>;
                    if (dsvm != null
                        && !dsvm.IsMapped
                        && dsvm.CurrentState != Cellstate.NotAllowed)
                    {
                        retval = true;
                    }
                }
                return retval;
            }

            set
            {
                OnPropertyChanged("CanMap");
            }
        }

        public bool CanDelete
        {
            get
            {
                // Only cells with a PartitionRef can be deleted. A bare disk segment with no
                // partition behind it gives false even when it is selected.
                bool retval = false;
               
                if (_prevBorder != null
                    && _prevBorder.bIsSelected)
                {
                    DiskSegmentViewModel<uint> dsvm = _prevBorder.DataContext as DiskSegmentViewModel<uint>;
                    if (dsvm != null
                        && dsvm.PartitionRef!=null)
                    {
                        retval = true;
                    }
                }
                return retval;
            }

            // Also raises CanUndo, because the callers that refresh delete state typically have
            // just changed the task list.
            set
            {
                OnPropertyChanged("CanDelete");
                OnPropertyChanged("CanUndo"); 
            }
        }


        #endregion


        /// =====================================================================
        // WIM PAGE BY PAGE CLASS FOR NAVIGATING TO PAGE
        /// =====================================================================

        #region EnablerMethods - Called from the main View Model

        internal override bool IsBootOrderPage()
        {
            return false;
        }

        /// <summary>
        /// This override, together with IsBootOrderPage returning false, is how the main view model
        /// tells that the current page is the image mapping page.
        /// </summary>
        internal override bool IsWimMapPage()
        {
            return true;
        }

        #endregion

        // --------------------------------------------

        #region IMAGE PROFILE, WIM and DISK definitions

        public ObservableCollection<ImageProfileViewModel> ImageProfileVMs
        {
            // Plain auto-property with no change notification. BuildVMData swaps in a new
            // collection instance, and ClearProfileVMs may set it to null.
            get; 
            set;
        }

        /// <summary>
        /// gets and sets the disk view model object
        /// </summary>
        public ObservableCollection<DiskViewModel<uint>> DiskDrives
        {
            get
            {
                // Both accessors forward to the parent wizard, so the disk collection is shared
                // with it rather than owned by this page.
                return parent.DiskDrives;

            }
            set
            {
                parent.DiskDrives = value;
            }
        }

        #endregion

        // --------------------------------------------

        #region Control Widths

        public double CtrlWidth { get; set; }

        #endregion

        /// <summary>
        /// Property for if the tree view should be expanded
        /// </summary>
        public bool IsNodeExpanded { get; set; }

        /// <summary>
        /// Property for the image root drive path
        /// </summary>
        public string RootPath
        {
            get
            {
                // Returns the image set's root path whenever Wims exists, even if that path is
                // itself null or empty.
                if (_recovery != null && _recovery.Wims != null)
                {
                    return (_recovery.Wims.RootPath);
                }

                // Without image data this is the enum member's name, the text "Windows", not a
                // resolved folder path.
                return System.Environment.SpecialFolder.Windows.ToString();
            }
        }

        /// <summary>
        /// set the display name of the wim page
        /// </summary>
        public override string DisplayName
        {
            get { return Strings.PageDisplayName_WimMap; }
        }

        /// <summary>
        /// set the column of the page
        /// </summary>
        public override int Column
        {
            get
            {
                // Position of this page among the wizard's columns.
                return 2;
            }
        }

        // --------------------------------------------

        #region Segment Border - sets IsMapped property for reset button

        /// <summary>
        /// Keeps track of the previous segment border
        /// </summary>
        public SegmentBorder prevBorder
        {
            get { return _prevBorder; }
            // Both CanDelete and CanMap read _prevBorder, so their bindings are refreshed on each
            // change. The old border's selection and colour are not touched here;
            // AssignImageToVolume resets them.
            set 
            { 
                _prevBorder = value;
                OnPropertyChanged("CanDelete");
                OnPropertyChanged("CanMap");
            }
        }

        #endregion

        /// <summary>
        /// selected wim information
        /// </summary>
        public ImageVolumeViewModel SelectedWimVolume
        {
            get { return _selectedObj; }
            // For a non-null value, the previous row is deselected before the new row is flagged.
            // For example, choosing A and then B leaves A.IsSelected false and B true. Assigning
            // null clears prevRow but leaves the last row's IsSelected flag unchanged.
            set
            {
                _selectedObj = value;

                if (_selectedObj != null)
                {
                    if (prevRow != null)
                    {
                        prevRow.IsSelected = false;
                    }
                    _selectedObj.IsSelected = true;
                }

                // Stored on every assignment, including null, so the next non-null choice only
                // deselects the row chosen just before it.
                prevRow = _selectedObj;

                OnPropertyChanged("CanMap");
                OnPropertyChanged("SelectedWimVolume");
            }
        }

        // ------------------------

        #region Wim Drop Node text and Images (not used)

        /// <summary>
        /// Node text
        /// </summary>
        public string NodeText { get; set; }

        /// <summary>
        /// Node image
        /// </summary>
        public ImageSource NodeImage
        {
            // Backing field for NodeImage; the setter raises NodeImage.
            get { return _dragAdornerSource; }
            set
            {
                _dragAdornerSource = value;
                OnPropertyChanged("NodeImage");
            }
        }
        #endregion

        // --------------------------------------------

        #region Base Class For Navigation definitions (overridden methods)

        internal override bool IsValid()
        {
            // The wizard checks this before allowing forward navigation, so the page is valid only
            // once _isReady has been set.
            return _isReady;
        }

        internal override bool CanMoveToPreviousPage()
        {
            return true;
        }

        internal override bool CanMoveToStartPage()
        {
            bool retVal = true;
            return retVal;
        }

        internal override bool ShowCommitButton()
        {
            return false;
        }

        /// <summary>
        /// With existing tasks, the user must accept losing the mappings. On Cancel, the tasks stay
        /// and _isReady is set true so the page stays valid. On OK, or when there were no tasks,
        /// every task is cleared and the page becomes not ready.
        /// </summary>
        internal override bool DoMoveToStartPage()
        {
            bool retVal = true;
            if (_recovery.TaskList.Count > 0)
            {
                MessageBoxResult result =  MessageBox.Show(Strings.WimMap_MappingWarning_lose_map, Strings.Warning, MessageBoxButton.OKCancel);

                if (result != MessageBoxResult.OK)
                {
                    retVal = false;
                    _isReady = true;
                    return retVal; 
                }
           }
            _isReady = false;
            _recovery.ClearTasks(); //clear the task list if exists
            return retVal;
        }

        /// <summary>
        /// Leaving the page forward requires at least one OS loader in the target machine's BCD
        /// store. Otherwise a warning is shown and navigation is refused.
        /// </summary>
        internal override bool CanMoveToNextPageProceed()
        {
            bool retVal = false;
            if (CheckAtLeastOneOSLoadersFromBCDStore())
            {
              retVal = true;
            }
            else
            {
                MessageBox.Show(Strings.WimMap_MappingWarning_no_boot_dvc, Strings.Warning, MessageBoxButton.OK);
            }
            
            return retVal;
        }

        #endregion

        // --------------------------------------------

        #region SetReady - sets the 'ok to go to the next page' flag

        public void SetReady()
        { 
            // Called after a successful mapping so that IsValid lets the wizard move on.
            _isReady = true;
        }
        #endregion

        #region Methods Called from the UI (by the Behaviors - e.g. Left-Button Double-Click, Drag n Drop and Undo)

        /// <summary>
        /// This method builds the VM data. It is called from Behavior code in the UI
        /// (e.g. when the mouse gets dropped at a location)
        /// </summary>
        public void LoadVMData()
        {
            // Full load used when the page is entered. The ready flag is set from the task list
            // first, so a page reopened with saved mappings is immediately valid. Then both the
            // image and disk view models are rebuilt.
            Debug.WriteLine("Mouse will be in WAIT state!!");
            this._recovery.logger.LogMessage("UI: LoadVMData(): calling BuildVMData()...", Logger.LogLevel.VERBOSE);

            if (_recovery.TaskList != null && _recovery.TaskList.Count > 0)
            {
                _isReady = true; 
            }
            else _isReady = false;

            // Called from WizardView.xaml.cs when user goes to Wim Map Page. Build both Wim and Disk VMs
            BuildVMData(BuildViewModelData.BuildDiskAndWimVM);

            // if user has already loaded and saved profiles, disks and wims, and has all the done wizard page up, update the done page when wim map page loads
            if(this.parent.CurrentPageIndex == 2 && AllDoneViewAction != null)
                this.AllDoneViewAction(true);  
        }

        /// <summary>
        /// Rebuilds only the disk side after a map, delete or undo. The image profile view models
        /// are kept, so _selectedObj still refers to a row that is on screen.
        /// </summary>
        public void ReLoadVMData()
        {
            this._recovery.logger.LogMessage("UI: ReLoadVMData(): calling BuildVMData()...", Logger.LogLevel.VERBOSE);
            Debug.WriteLine("Mouse will be in WAIT state!!");

            // Called from WizardView.xaml.cs when user goes to Wim Map Page. Build both Wim and Disk VMs
            BuildVMData(BuildViewModelData.BuildDiskVMOnly);

            // Figure out which kind of lcoation this is (segment, partition, volume) from the selected wim object, then
            // Redo the ImageRecoveryTask for the segment / partition / volume on the destination device
            if (_selectedObj != null)
            {
                if (_selectedObj.IsSelected)
                {
                    // The rebuild creates fresh segment view models with no trial task and no cell
                    // state, so the Try pass is repeated for the image that is still selected.
                    // Without it, the cells would lose their colours and the TryTaskRef that
                    // AssignImageToVolume uses.
                    RecalculateDeviceCellBackgrounds(_selectedObj);
                }
            }

            // The rebuilt segments and the changed task list affect all three button states, so
            // each is re-read.
            OnPropertyChanged("CanUndo");
            OnPropertyChanged("CanDelete");
            OnPropertyChanged("CanMap");
            // Invoked without a null check, unlike the call in LoadVMData.
            AllDoneViewAction(true);
        }


        //---------

        private enum BuildViewModelData { BuildWimVMOnly = 0, BuildDiskVMOnly, BuildDiskAndWimVM };

        // Buils the View Model Data - default parameter is to build both the Wim and DIsk View Model
        private void BuildVMData(BuildViewModelData whichVMToBuild)
        {
            // Shared builder for LoadVMData and ReLoadVMData. The enum chooses whether the image
            // profile side, the disk side or both are rebuilt. Any exception is logged and
            // swallowed, so the page keeps whatever was built before the failure.
            try
            {
                // This switch only picks a log line. The branches below test the enum value again.
                switch (whichVMToBuild)
                {
                    case BuildViewModelData.BuildWimVMOnly:
                        this._recovery.logger.LogMessage("UI: Start of BuildVMData() function. Building Wim View only.", Logger.LogLevel.VERBOSE);
                        break;
                    case BuildViewModelData.BuildDiskVMOnly:
                        this._recovery.logger.LogMessage("UI: Start of BuildVMData() function. Building Disk View only.", Logger.LogLevel.VERBOSE);
                        break;
                    case BuildViewModelData.BuildDiskAndWimVM:
                        this._recovery.logger.LogMessage("UI: Start of BuildVMData() function. Building Wim AND Disk Views.", Logger.LogLevel.VERBOSE);
                        break;
                    default:
                        this._recovery.logger.LogMessage("UI: Start of BuildVMData() function. (need to update log statement for new enum)", Logger.LogLevel.VERBOSE);
                        break;
                }

                // The wait cursor covers the whole rebuild. The finally block resets it even when
                // an exception is swallowed.
                Mouse.OverrideCursor = Cursors.Wait;

                // ----------------

                if (whichVMToBuild == BuildViewModelData.BuildWimVMOnly || whichVMToBuild == BuildViewModelData.BuildDiskAndWimVM)
                {
                    // Existing profiles are cleared first. If the page index is still below 2 they
                    // are not rebuilt, and ImageProfileVMs is left null.
                    if (ImageProfileVMs != null && ImageProfileVMs.Count > 0)
                    {
                        ClearProfileVMs();
                    }

                    if (this.parent.CurrentPageIndex >= 2)
                    {
                        ImageProfileVMs = new ObservableCollection<ImageProfileViewModel>();

                        if (_recovery != null
                            && _recovery.Wims != null
                            && _recovery.Wims.Profiles != null
                            && _recovery.Wims.Profiles.Count > 0)
                        {
                            _recovery.logger.LogMessage("UI: BuildVMData(): getting image profiles....", Logger.LogLevel.VERBOSE);

                            // Zero-based position of each profile. For example, three profiles
                            // become view models with indexes 0, 1 and 2, in the list's order.
                            uint profileIndex = 0;
                            // Add all the in-memory data
                            foreach (IImageProfile profile in _recovery.Wims.Profiles)
                            {
                                ImageProfileViewModel iprofile = new ImageProfileViewModel(_recovery.Wims, profile,profileIndex);
                                _recovery.logger.LogMessage("UI: BuildVMData(): found image profile {0}", iprofile.Name, Logger.LogLevel.VERBOSE);
                                ImageProfileVMs.Add(iprofile);
                                ++profileIndex;
                            }
                        }
                        else
                        {
                            if (_recovery == null) _recovery.logger.LogMessage("UI: BuildVMData(): Not adding backups to view model - _recovery == null", Logger.LogLevel.ERROR);
                            else if (_recovery.Wims == null) _recovery.logger.LogMessage("UI: BuildVMData(): Not adding backups to view model - _recovery.Wims == null", Logger.LogLevel.ERROR);
                            else if (_recovery.Wims.Profiles == null) _recovery.logger.LogMessage("UI: BuildVMData(): Not adding backups to view model - _recovery.Wims.Profiles = null", Logger.LogLevel.ERROR);
                            else if (_recovery.Wims.Profiles.Count == 0) _recovery.logger.LogMessage("UI: BuildVMData(): Not adding backups to view model - _recovery.Wims.Profiles.Count = 0", Logger.LogLevel.ERROR);
                        }
                    }
                    else
                    {
                        _recovery.logger.LogMessage("UI: BuildVMData(): Not adding backups to view model because a backup hasn't been selected and loaded yet.", Logger.LogLevel.VERBOSE);
                    }
                }

                // -------------------------------------------------------////////////---
                // DISK VM
                // -------------------------------------------------------////////////---

                if (whichVMToBuild == BuildViewModelData.BuildDiskVMOnly || whichVMToBuild == BuildViewModelData.BuildDiskAndWimVM)
                {
                    // A null collection is created through the parent. An existing one is cleared
                    // in place, so the same instance stays bound to the UI.
                    if (DiskDrives == null)
                    {
                        DiskDrives = new ObservableCollection<DiskViewModel<uint>>();
                    }
                    else if (DiskDrives != null && DiskDrives.Count > 0)
                    {
                        DiskDrives.Clear();
                    }

                    if (_recovery.Machines != null)
                    {
                        _recovery.logger.LogMessage("UI: BuildVMData(): Getting disks...", Logger.LogLevel.VERBOSE);
                        IDisk[] diskarray = _recovery.Machines.GetDisks();
                        // Counts every disk in the array, including disks skipped for having no
                        // segment array. For example, if the first disk returns null segments, the
                        // second still gets index 1 while it sits at position 0 of DiskDrives.
                        uint diskdriveindex = 0;

                        if (diskarray != null)   // GetDisks will return a 0length array or a FilledAray, so as we're 0ReferenceBased we can do this...
                        {
                            foreach (IDisk thediskdrive in diskarray)
                            {
                                _recovery.logger.LogMessage("UI: BuildVMData(): Disk index {0}: Getting disks segments...", diskdriveindex, Logger.LogLevel.VERBOSE);
                                IDiskSegment[] segmentarray = thediskdrive.GetDiskSegments();
                                DiskViewModel<uint> disk = null;
                                uint segindex = 0;

                                if (segmentarray != null)
                                {
                                    // Built with the segment count so that every cell on the disk
                                    // can be sized against CtrlWidth.
                                    disk = new DiskViewModel<uint>(thediskdrive, diskdriveindex, CtrlWidth, segmentarray.Length, _recovery);
                                    segindex = 0;

                                    foreach (IDiskSegment seg in segmentarray)
                                    {
                                        _recovery.logger.LogMessage("UI: BuildVMData(): at Disk index {0}, Segment {1}", diskdriveindex, segindex, Logger.LogLevel.VERBOSE);
                                        // Each segment view model receives its disk, its
                                        // zero-based position, the control width and the segment
                                        // count of that disk.
                                        DiskSegmentViewModel<uint> thesegment = new DiskSegmentViewModel<uint>(ref disk, seg, segindex, CtrlWidth, segmentarray.Length, _recovery);

                                        if (thesegment != null && thesegment.VolumeRef != null) // Check if the selected target partition was previously mapped to an image - set VM.IsMapped property to 'true' if 'yes' and map the VolumeViewModel object
                                        {
                                            // Mapped state is read from the library's volume
                                            // object, so a mapping survives the rebuild even
                                            // though the segment view model is new.
                                            thesegment.IsMapped = (thesegment.VolumeRef.ImageVolume == null) ? false : true;

                                            if (thesegment.IsMapped)
                                            {
                                                _recovery.logger.LogMessage("UI: BuildVMData(): [From Quillons ImageVolume object] Disk index {0}, Segment {1} is mapped from {2}", diskdriveindex, segindex, thesegment.VolumeRef.ImageVolume.ImageFile.Path, Logger.LogLevel.VERBOSE);
                                            }
                                            else
                                            {
                                                _recovery.logger.LogMessage("UI: BuildVMData(): Disk index {0}, Segment {1} is not mapped. [Quillons ImageVolume object is null]", diskdriveindex, segindex, Logger.LogLevel.VERBOSE);
                                            }

                                            // The library's image volume object is copied as is,
                                            // and is null when the segment is unmapped.
                                            thesegment.MappedImageVolume = thesegment.VolumeRef.ImageVolume; // map this to the library's objects

                                            if (thesegment.MappedImageVolume != null) // Restore the VM.MappedImageVolume to UI's ImageVolumeVM object(holds wim-specific stuff)
                                            {
                                                // Get the Border View control (SegmentBorder object) which is the DataContext of any ImageRecoveryTask (TaskApplyWim) that may be in the Task List
                                                // (_recover.TaskList). This is how we can find the UI's ImageVolumeViewModel object which was linked to the mapped partition (due to a previous
                                                // save-point for this Recovery file). 
                                                // - If no match is found, a wim has not yet been assigned to the selected partition

                                                if (_recovery.TaskList != null)
                                                {
                                                    // Finds the apply task for this segment's image file
                                                    // so the UI's image volume view model can be copied
                                                    // from the segment view model held by the task's
                                                    // border. The first match with a non-null view model
                                                    // ends the search. A border whose DataContext is not
                                                    // a segment view model also ends it.
                                                    foreach (TaskItem taskitem in _recovery.TaskList)
                                                    {
                                                        bool isApplyTask = false;

                                                        // The text of the task element marks apply tasks. An
                                                        // entry whose image file matches but that is not an
                                                        // apply task, such as a delete task, is passed over.
                                                        if (((taskitem).TaskElement).ToString().Contains("TaskApplyImageVolumeTo"))
                                                        { isApplyTask = true; }

                                                        // When a task has no image volume, the
                                                        // null-conditional operator yields null, so it
                                                        // matches only a segment whose mapped image has no
                                                        // file.
                                                        if (taskitem.ImageVolumeElement?.ImageFile == thesegment.MappedImageVolume.ImageFile)
                                                        {
                                                            if (isApplyTask)
                                                            {
                                                                _recovery.logger.LogMessage("UI: BuildVMData(): Found task in task list that is associated with this image file...", Logger.LogLevel.VERBOSE);
                                                                DiskSegmentViewModel<uint> taskBvm = taskitem.BorderObject.DataContext as DiskSegmentViewModel<uint>;

                                                                if (taskBvm != null)
                                                                {
                                                                    if (taskBvm.MappedImageVolumeVM != null)
                                                                    {
                                                                        thesegment.MappedImageVolumeVM = taskBvm.MappedImageVolumeVM; //restore the UI's ImageVolumeVM object

                                                                        // Empty unless the view model carries a non-empty
                                                                        // backup set name. It is used only in the log line
                                                                        // below.
                                                                        string backupset = "";
                                                                        if (thesegment.MappedImageVolumeVM.BackupSetName != null && thesegment.MappedImageVolumeVM.BackupSetName.Length > 0)
                                                                        {
                                                                            backupset = thesegment.MappedImageVolumeVM.BackupSetName;
                                                                        }

                                                                        _recovery.logger.LogMessage("UI: BuildVMData(): Located wim image info [for UI's ImageVolumeVM] - found backup set name '{0}' in task list. It is associated with this segment (disk index {1}, disk number {2}, segment {3}). Task was {4}", backupset, diskdriveindex, thediskdrive.Number.ToString(), segindex, ((taskitem).TaskElement).ToString(), Logger.LogLevel.VERBOSE);
                                                                        break;
                                                                    }
                                                                    else    // Else - this is OK; just means that the task list has a partition assigned to it but the user is backing up to a different location;
                                                                    {       // Supported scenario but we need to keep checking for the actual task list item we're looking for
                                                                        _recovery.logger.LogMessage("UI: BuildVMData(): Warning: MappedImageVolumeVM object is set to null - keep looking. (disk index {1}, disk number {2}, segment {3}). Task was {4}", diskdriveindex, thediskdrive.Number.ToString(), segindex, ((taskitem).TaskElement).ToString(), Logger.LogLevel.VERBOSE);
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    _recovery.logger.LogMessage("UI: BuildVMData(): Error: Unable to get wim image info that is associated with this disk - disc index = {0}, disk number = {1}, segment = {2} - DataContext is null", diskdriveindex, thediskdrive.Number.ToString(), segindex, Logger.LogLevel.ERROR);
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                _recovery.logger.LogMessage("UI: BuildVMData(): There is no wim image associated with this segment (disk index {0}, disk number {1}, segment {2})", diskdriveindex, thediskdrive.Number.ToString(), segindex, Logger.LogLevel.VERBOSE);
                                            }
                                        }
                                        else
                                        {
                                            _recovery.logger.LogMessage("UI: BuildVMData(): There is no volume ref on this disk segment (disk index {0}, disk number {1}, segment {2})", diskdriveindex, thediskdrive.Number.ToString(), segindex, Logger.LogLevel.VERBOSE);
                                        }

                                        // Every segment gets a cell, including segments without a
                                        // volume, so the disk strip covers the whole disk.
                                        disk.PartitionVMs.Add(thesegment);
                                        segindex++;
                                    }
                                }
                                else
                                {
                                    _recovery.logger.LogMessage("UI: BuildVMData(): segmentarray = null; unable to add segment/partition for disc index {0}, disk number {1}", diskdriveindex, thediskdrive.Number.ToString(), Logger.LogLevel.ERROR);
                                }

                                // The disk is null only when its segment array was null. Such a
                                // disk shows no row.
                                if (disk != null)
                                {
                                    DiskDrives.Add(disk);
                                }
                                diskdriveindex++;
                            }
                        }
                        else
                        {
                            _recovery.logger.LogMessage("UI: BuildVMData(): diskarray = null; can't get disk segments", Logger.LogLevel.ERROR);
                        }
                    }
                    else
                    {
                        _recovery.logger.LogMessage("UI: BuildVMData(): _recovery.Machines = null; can't get disks", Logger.LogLevel.ERROR);

                    }
                }
                Debug.WriteLine("Mouse is back to normal!!");
            }
            catch (Exception ex)
            {
                // The stack trace comes from a new StackTrace at this catch site, not from the
                // exception. Only the first inner exception's message is included here.
                string message1 = "";
                string message2 = "";
                string message3 = "";

                StackTrace st = new StackTrace();
                if (st != null)
                {
                    message3 = "Stack trace : " + st.ToString();
                }

                if (ex != null)
                {
                    message1 = ex.Message;
                    if (ex.InnerException != null)
                    {
                        message2 = "InnerException : ";
                        message2 += ex.InnerException.Message;
                    }
                }
                string message = "Exception encountered in ImageRecovery UI in BuildVMData() method: " + message1 + " " + message2 + " " + message3;
                if (_recovery.logger != null)
                {
                    _recovery.logger.LogMessage(message, Logger.LogLevel.ERROR);
                }
                Console.WriteLine(message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }

            // Runs after the finally block on both the normal and the exception path.
            this._recovery.logger.LogMessage("UI: BuildVMData(): Exiting function.", Logger.LogLevel.VERBOSE);
        }

        // -------------------------------------------------------------------
        // Clear backups info from View Models
        // -------------------------------------------------------------------

        private void ClearProfileVMs()
        {
            // This object was declared/allocated in this class 
            if (ImageProfileVMs != null && ImageProfileVMs.Count > 0)
            {
                // Clears and then drops the collection. An empty but non-null collection is left
                // unchanged, because the check above skips it.
                ImageProfileVMs.Clear();
                ImageProfileVMs = null;
            }
        }

        // --------------------------------------------------------------
        // Core of BuildVMData - rebuilds Disk View Model only.
        // --------------------------------------------------------------
        private void ReBuildVMData()
        {
            // Disk-only rebuild with the same matching logic as BuildVMData. Here a null disk
            // array, segment array or task list raises an exception, which the catch below records
            // as a fatal message before the cursor is reset.
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                if (DiskDrives == null)
                {
                    DiskDrives = new ObservableCollection<DiskViewModel<uint>>();
                }
                else if (DiskDrives != null && DiskDrives.Count > 0)
                {
                    DiskDrives.Clear();
                }

                if (_recovery.Machines != null)
                {
                    IDisk[] diskarray = _recovery.Machines.GetDisks();
                    uint diskdriveindex = 0;

                    foreach (IDisk thediskdrive in diskarray)
                    {
                        IDiskSegment[] segmentarray = thediskdrive.GetDiskSegments();
                        DiskViewModel<uint> disk = null;
                        uint segindex = 0;

                        disk = new DiskViewModel<uint>(thediskdrive, diskdriveindex, CtrlWidth, segmentarray.Length, _recovery);
                        segindex = 0;

                        foreach (IDiskSegment seg in segmentarray)
                        {
                            DiskSegmentViewModel<uint> thesegment = new DiskSegmentViewModel<uint>(ref disk, seg, segindex, CtrlWidth, segmentarray.Length, _recovery);

                            if (thesegment != null && thesegment.VolumeRef != null) // Check if the selected target partition was previously mapped to an image - set VM.IsMapped property to 'true' if 'yes' and map the VolumeViewModel object
                            {
                                thesegment.IsMapped = (thesegment.VolumeRef.ImageVolume == null) ? false : true;
                                thesegment.MappedImageVolume = thesegment.VolumeRef.ImageVolume; // map this to the library's objects

                                if (thesegment.MappedImageVolume != null) // Restore the VM.MappedImageVolume to UI's ImageVolumeVM object(holds wim-specific stuff)
                                {
                                    // Get the Border View control (SegmentBorder object) which is the DataContext of any ImageRecoveryTask (TaskApplyWim) that may be in the Task List
                                    // (_recover.TaskList). This is how we can find the UI's ImageVolumeViewModel object which was linked to the mapped partition (due to a previous
                                    // save-point for this Recovery file). 
                                    // - If no match is found, a wim has not yet been assigned to the selected partition

                                    foreach (TaskItem taskitem in _recovery.TaskList)
                                    {
                                        string taskitemName = taskitem.GetType().ToString();
                                        string originalTaskitemName = ((taskitem).TaskElement).ToString();

                                        bool isApplyTask = false;

                                        // Matches only task texts that begin with the apply-task
                                        // prefix, whereas BuildVMData accepts the text anywhere in
                                        // the string.
                                        if (((taskitem).TaskElement).ToString().StartsWith("TaskApplyImageVolumeTo"))
                                        {
                                            isApplyTask = true;
                                        }

                                        if (taskitem.ImageVolumeElement?.ImageFile == thesegment.MappedImageVolume.ImageFile)
                                        {
                                            if (isApplyTask)
                                            {
                                                _recovery.logger.LogMessage("UI: ReBuildVMData(): Found task in task list that is associated with this image file...", Logger.LogLevel.VERBOSE);
                                                DiskSegmentViewModel<uint> taskBvm = taskitem.BorderObject.DataContext as DiskSegmentViewModel<uint>;

                                                if (taskBvm != null)
                                                {
                                                    if (taskBvm.MappedImageVolumeVM != null)
                                                    {
                                                        thesegment.MappedImageVolumeVM = taskBvm.MappedImageVolumeVM; //restore the UI's ImageVolumeVM object

                                                        string backupset = "";
                                                        if (thesegment.MappedImageVolumeVM.BackupSetName != null && thesegment.MappedImageVolumeVM.BackupSetName.Length > 0)
                                                        {
                                                            backupset = thesegment.MappedImageVolumeVM.BackupSetName;
                                                        }

                                                        _recovery.logger.LogMessage("UI: ReBuildVMData(): Located wim image info [for UI's ImageVolumeVM] - found backup set name '{0}' in task list. It is associated with this segment (disk index {1}, disk number {2}, segment {3}). Task was {4}", backupset, diskdriveindex, thediskdrive.Number.ToString(), segindex, ((taskitem).TaskElement).ToString(), Logger.LogLevel.VERBOSE);
                                                        break;
                                                    }
                                                    else    // Else - this is OK; just means that the task list has a partition assigned to it but the user is backing up to a different location;
                                                    {       // Supported scenario but we need to keep checking for the actual task list item we're looking for
                                                        _recovery.logger.LogMessage("UI: ReBuildVMData(): Warning: MappedImageVolumeVM object is set to null - keep looking. (disk index {1}, disk number {2}, segment {3}). Task was {4}", diskdriveindex, thediskdrive.Number.ToString(), segindex, ((taskitem).TaskElement).ToString(), Logger.LogLevel.VERBOSE);
                                                    }
                                                }
                                                else
                                                {
                                                    _recovery.logger.LogMessage("UI: ReBuildVMData(): Error: Unable to get wim image info that is associated with this disk - disc index = {0}, disk number = {1}, segment = {2} - DataContext is null", diskdriveindex, thediskdrive.Number.ToString(), segindex, Logger.LogLevel.ERROR);
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    _recovery.logger.LogMessage("UI: ReBuildVMData(): There is no wim image associated with this segment (disk index {0}, disk number {1}, segment {2})", diskdriveindex, thediskdrive.Number.ToString(), segindex, Logger.LogLevel.VERBOSE);
                                }
                            }

                            disk.PartitionVMs.Add(thesegment);
                            segindex++;
                        }
                        DiskDrives.Add(disk);
                        diskdriveindex++;
                    }
                }
            }
            catch (Exception ex)
            {
                string message1 = "";
                string message2 = "";
                string message3 = "";

                StackTrace st = new StackTrace();
                if (st != null)
                {
                    message3 = "Stack trace : " + st.ToString();
                }

                if (ex != null)
                {
                    message1 = ex.Message;
                    if (ex.InnerException != null)
                    {
                        message2 = "InnerException : ";
                        message2 += ex.InnerException.Message;
                    }
                }
                string message = "Exception encountered in ImageRecovery UI in ReBuildVMData() method: " + message1 + " " + message2 + " " + message3;
                if (_recovery.logger != null)
                {
                    _recovery.logger.LogFatalMessage(message);
                }
                Console.WriteLine(message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        #endregion


        #region Grid Size Recalculation Methods - Based on changes to the columns.
        /// <summary>
        /// Method used to re-sizes the cells in all the views to cope with window size changes.
        /// </summary>
        public void RecalculateDeviceCellWidths()
        {
            // Callers update CtrlWidth first, because every segment's GridWidth is copied from it.
            // RectWidth is reset to 0 on each segment. Exceptions are logged and not rethrown.
            try
            {
                // Check the whole shebang does exist
                if (DiskDrives != null)
                {
                    // Enumerate through all the drives (usually just 1)
                    foreach (DiskViewModel<uint> dvm in DiskDrives)
                    {
                        if (dvm.PartitionVMs != null)
                        {
                            // Enumerate through all the partitions (usually 1 or more)
                            foreach (DiskSegmentViewModel<uint> pvm in dvm.PartitionVMs)
                            {
                                pvm.GridWidth = CtrlWidth;
                                pvm.RectWidth = 0;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _recovery.logger.LogMessage("UI: Exception in RecalculateDeviceCellWidths() was ", ex.Message, Logger.LogLevel.ERROR);
            }
        }
        #endregion

        #region Grid Background Recalculation Methods - Based on Drag Rubbernmand over the cell
        /// <summary>
        /// Re-calculates the background of the cells in all the views
        /// </summary>
        /// <param name="selectedRecoveryImageItem"></param>
        public void RecalculateDeviceCellBackgrounds(ImageVolumeViewModel selectedRecoveryImageItem)
        {
            // For the chosen image, creates a trial task on every segment and calls Try. The
            // result colours the cell green, yellow or red, and the task stays in TryTaskRef so
            // AssignImageToVolume can later confirm and run it on the same object.
            try
            {
                _recovery.logger.LogMessage("UI: Start of RecalculateDeviceCellBackgrounds(). Figure out if it' a segment, partition, or volume, and determine cell background color.", Logger.LogLevel.VERBOSE);

                // Check the whole shebang does exist
                if (DiskDrives != null)
                {
                    int diskIndex = 0;
                    // Segment position within the current disk. It is reset to 0 after each disk,
                    // so log lines number segments per disk.
                    int Index = 0;
                    TaskState taskState = TaskState.NotTried;

                    // Enumerate through all the drives on the machine we are recovering to (usually 1)
                    foreach (DiskViewModel<uint> dvm in DiskDrives)
                    {
                        _recovery.logger.LogMessage("UI: RecalculateDeviceCellBackgrounds(): at disk index {0} (disk number {1}). Check each segment on this disk...",diskIndex, dvm.DiskRef.Number, Logger.LogLevel.VERBOSE);
                        foreach (DiskSegmentViewModel<uint> seg in dvm.PartitionVMs)
                        {
                            string whichKind = "XXX";
                            uint DetailDiskNum = seg.SegmentRef.Disk.Number;
                            // Reset for every segment, so a Try that throws leaves this value and
                            // the finally block turns the cell red.
                            taskState = TaskState.NotAllowed;

                            _recovery.logger.LogMessage("UI: RecalculateDeviceCellBackgrounds(): at disk index {0} (disk number {1}). Checking segment {2}...", diskIndex,DetailDiskNum, Index, Logger.LogLevel.VERBOSE);

                            // The previous image's trial task is dropped first. A segment that
                            // matches none of the cases below then ends with no task rather than a
                            // stale one.
                            if (seg.TryTaskRef != null) { seg.TryTaskRef = null; }

                            // The kind of target follows from which references are set. SegmentRef
                            // alone is unallocated space, SegmentRef plus PartitionRef is a
                            // partition without a volume, and all three together is a volume. A
                            // VolumeRef without a PartitionRef falls to the error branch.
                            if (seg.SegmentRef != null
                            && seg.VolumeRef == null
                            && seg.PartitionRef == null)
                            {
                                _recovery.logger.LogMessage("UI: RecalculateDeviceCellBackgrounds(): Found Segment - CreateTaskToApplyImageToDiskSegment on disk number {0} (disk index {1}), segment {2}",DetailDiskNum,diskIndex, Index, Logger.LogLevel.VERBOSE);
                                whichKind = "DiskSegment";
                                // A null selectedRecoveryImageItem throws here. The outer catch
                                // then ends the whole pass, and the remaining segments keep their
                                // earlier state.
                                seg.TryTaskRef = TaskFactory.CreateTaskToApplyImageToDiskSegment(selectedRecoveryImageItem.Volume,seg.SegmentRef);
                                seg.TryTaskRefType = DiskSegmentViewModel<uint>.TryTaskType.Segment;
                            }
                            else if (seg.SegmentRef != null
                                && seg.VolumeRef == null
                                && seg.PartitionRef != null)
                            {
                                _recovery.logger.LogMessage("UI: RecalculateDeviceCellBackgrounds(): Found Partition - CreateTaskToApplyImageToPartition on disk {0} (disk index {1}), segment {2}",DetailDiskNum, diskIndex, Index, Logger.LogLevel.VERBOSE);
                                whichKind = "Partition";
                                seg.TryTaskRef =  TaskFactory.CreateTaskToApplyImageToPartition(selectedRecoveryImageItem.Volume, seg.PartitionRef);
                                seg.TryTaskRefType = DiskSegmentViewModel<uint>.TryTaskType.Partition;
                            }
                            else if (seg.SegmentRef != null
                                && seg.VolumeRef != null
                                && seg.PartitionRef != null)
                            {
                                _recovery.logger.LogMessage("UI: RecalculateDeviceCellBackgrounds(): Found Volume - CreateTaskToApplyImageToVolume on disk number {0} (disk index {1}), segment {2}",DetailDiskNum, diskIndex, Index, Logger.LogLevel.VERBOSE);
                                whichKind = "Volume";
                                seg.TryTaskRef = TaskFactory.CreateTaskToApplyImageToVolume(selectedRecoveryImageItem.Volume, seg.VolumeRef);
                                seg.TryTaskRefType = DiskSegmentViewModel<uint>.TryTaskType.Volume;
                            }
                            else
                            {
                                _recovery.logger.LogMessage("UI: RecalculateDeviceCellBackgrounds(): segment {0} on disk number {1} (disk index {2}) isn't a segment, partition or volume!", Index, DetailDiskNum, diskIndex, Logger.LogLevel.ERROR);
                            }
                           
                            if (seg.TryTaskRef != null)
                            {
                                _recovery.logger.LogMessage("UI: RecalculateDeviceCellBackgrounds(): calling Try() for CreateTaskToApplyImageTo{0} on disk number {1} (disk index {2}), segment {3}",whichKind, DetailDiskNum, diskIndex, Index, Logger.LogLevel.VERBOSE);
                                try
                                {
                                    taskState = seg.TryTaskRef.Try();
                                }
                                catch (Exception ex)
                                {
                                    string message1 = "";
                                    string message2 = "";
                                    string message3 = "";

                                    StackTrace st = new StackTrace();
                                    if (st != null)
                                    {
                                        message3 = "Stack trace : " + st.ToString();
                                    }

                                    if (ex != null)
                                    {
                                        message1 = ex.Message;
                                        // Walks the whole inner exception chain. For example, a
                                        // chain of two inner exceptions yields two "Inner
                                        // exception" parts in the message.
                                        for (Exception e = ex.InnerException; e != null; e = e.InnerException)
                                        {
                                            message2 += " Inner exception : ";
                                            message2 += e.Message;
                                        }
                                    }
                                    string message = "Exception encountered in ImageRecovery UI during TRY in RecalculateDevieCellBackgrounds: Defaulting to RED Cell. "
                                                    + message1 + " " + message2 + " " + message3;
                                    if (_recovery.logger != null)
                                    {
                                        _recovery.logger.LogMessage(message, Logger.LogLevel.ERROR);
                                    }
                                    Console.WriteLine(message);
                                    taskState = TaskState.NotAllowed;
                                }
                                finally
                                {
                                    // Only Ready, NeedsConfirmation and NotAllowed change the
                                    // cell. Any other state after Try is logged, and the cell
                                    // keeps its previous colour.
                                    switch (taskState)
                                    {
                                        case TaskState.Cancelled:
                                            _recovery.logger.LogMessage("UI: RecalculateDeviceCellBackgrounds(): Unexpected Task State after Try = Cancelled", Logger.LogLevel.ERROR);
                                            break;
                                        case TaskState.Done:
                                            _recovery.logger.LogMessage("UI: RecalculateDeviceCellBackgrounds(): Unexpected Task State after Try = Done", Logger.LogLevel.ERROR);
                                            break;
                                        case TaskState.NotTried:
                                            _recovery.logger.LogMessage("UI: RecalculateDeviceCellBackgrounds(): Unexpected Task State after Try = Not Tried", Logger.LogLevel.ERROR);
                                            break;
                                        case TaskState.Undone:
                                            _recovery.logger.LogMessage("UI: RecalculateDeviceCellBackgrounds(): Unexpected Task State after Try = Undone", Logger.LogLevel.ERROR);
                                            break;
                                        case TaskState.NeedsConfirmation:
                                            _recovery.logger.LogMessage("UI: RecalculateDeviceCellBackgrounds(): Task State after Try = Needs Confirmation (yellow)", Logger.LogLevel.VERBOSE);
                                            seg.CurrentState = Cellstate.NeedsConfirmation; // yellow
                                            break;
                                        case TaskState.NotAllowed:
                                            _recovery.logger.LogMessage("UI: RecalculateDeviceCellBackgrounds(): Task State after Try = Not Allowed (red)", Logger.LogLevel.VERBOSE);
                                            seg.CurrentState = Cellstate.NotAllowed; // red
                                            break;
                                        case TaskState.Ready:
                                            _recovery.logger.LogMessage("UI: RecalculateDeviceCellBackgrounds(): Task State after Try = Ready (green)", Logger.LogLevel.VERBOSE);
                                            seg.CurrentState = Cellstate.Ready; // green
                                            break;
                                        default:
                                            _recovery.logger.LogMessage("UI: RecalculateDeviceCellBackgrounds(): Unsupported Task State after Try = {0}", taskState.ToString(), Logger.LogLevel.ERROR);
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                _recovery.logger.LogMessage("UI: RecalculateDeviceCellBackgrounds(): Failed at CreateTaskToApplyImageTo{0} on disk number {1} (disk index {2}), segment {3} - TryTaskRef = null",whichKind, DetailDiskNum, diskIndex, Index, Logger.LogLevel.ERROR);
                            }
                            // Advanced for every segment, including ones that got no task, so the
                            // logged numbers stay aligned with the segment positions.
                            Index++;
                        }
                        _recovery.logger.LogMessage("UI: RecalculateDeviceCellBackgrounds(): finished checking the disk at index {0}",diskIndex, Logger.LogLevel.VERBOSE);
                        diskIndex++;
                        Index = 0;
                    }
                }
                _recovery.logger.LogMessage("UI: RecalculateDeviceCellBackgrounds(): finished checking all disk drives on Recovery Machine", Logger.LogLevel.VERBOSE);
            }
            catch (Exception ex)
            {
                string message1 = "";
                string message2 = "";
                string message3 = "";

                StackTrace st = new StackTrace();
                if (st != null)
                {
                    message3 = "Stack trace : " + st.ToString();
                }

                if (ex != null)
                {
                    message1 = ex.Message;
                    if (ex.InnerException != null)
                    {
                        message2 = "InnerException : ";
                        message2 += ex.InnerException.Message;
                    }
                }
                string message = "Exception encountered in ImageRecovery UI in RecalculateDeviceCellBackgrounds after TRY(): " + message1 + " " + message2 + " " + message3;
                if (_recovery.logger != null)
                {
                    _recovery.logger.LogMessage(message, Logger.LogLevel.FATAL);
                }
                Console.WriteLine(message);
            }
        }


        #endregion

        #region Delete Partition / Volume - New/Modified version for delete undo support

        // ----------------------------------------------------
        // Return values for DeletePartition:

        // 0 = successfully completed.
        // 1 = Error or cancelled, not completed.
        // 2 = Cancelled at the delete confirmation, not completed.
        //
        // ----------------------------------------------------

        public int DeletePartition(out uint diskNum, out string partNum, out double windowHeight)
        {
            // The out values keep these initial contents on any exit before the segment view model
            // is read. windowHeight is whatever AssignImageToVolume last captured.
            diskNum = 99;
            partNum = "";
            windowHeight = recoveryWindowHeight;
            deleteTaskType deleteType = deleteTaskType.Unknown;

            this._recovery.logger.LogMessage("UI: Starting DeletePartition()", Logger.LogLevel.VERBOSE);

            try
            {
                DiskSegmentViewModel<uint> delete_dsvm;
                // A null prevBorder throws into the outer catch, which returns 1. A DataContext
                // that is not a segment view model skips everything and also returns 1, with no
                // message shown.
                delete_dsvm = prevBorder.DataContext as DiskSegmentViewModel<uint>;

                if (delete_dsvm != null)
                {
                    partNum = delete_dsvm.PartitionNumber;
                    diskNum = delete_dsvm.SegmentRef.Disk.Number;

                    // Deleting a mapped cell first needs the user's consent. The segment's current
                    // trial task is then handed to RemoveTask before the delete task is built.
                    // Cancelling here returns 1, not 2.
                    if (delete_dsvm.IsMapped)
                    {
                        MessageBoxResult result = MessageBox.Show(Strings.WimMap_MappingWarning_already_mapped, Strings.Warning, MessageBoxButton.OKCancel);
                        if (result != MessageBoxResult.OK)
                        {
                            this._recovery.logger.LogMessage("UI: DeletePartition(): user cancelled the delete operation.", Logger.LogLevel.VERBOSE);
                            return 1;
                        }

                        // call RemoveTask here to take care of pre-mapped wim.[Sends the DataContext/DVSM for removal from the TaskList]
                        this._recovery.logger.LogMessage("UI: DeletePartition(): Calling RemoveTask() before delete.", Logger.LogLevel.VERBOSE);
                        _recovery.RemoveTask(delete_dsvm.TryTaskRef);
                    }

                    // Build a common target from the Wim View Model which we update forthe purposes of deleting 
                    IImageVolume targetWim;
                    // The remove-task factories receive the first volume of the first protected
                    // machine in the first profile, or null when the image data has no volume at
                    // that position.
                    if(_recovery.Wims != null 
                        && _recovery.Wims.Profiles != null 
                        && _recovery.Wims.Profiles.Count > 0 
                        && _recovery.Wims.Profiles[0].ProtectedMachines != null 
                        && _recovery.Wims.Profiles[0].ProtectedMachines.Count > 0 
                        && _recovery.Wims.Profiles[0].ProtectedMachines[0].Volumes!=null
                        && _recovery.Wims.Profiles[0].ProtectedMachines[0].Volumes.Count>0)
                        targetWim = _recovery.Wims.Profiles[0].ProtectedMachines[0].Volumes[0];
                    else
                        targetWim = null;
                    ITask delPart = null;

                    // Create a delete Task
                    if (delete_dsvm.VolumeRef != null)
                    {
                        // Volume
                        this._recovery.logger.LogMessage("UI: DeletePartition(): Create task to delete a volume...", Logger.LogLevel.VERBOSE);
                        delPart = TaskFactory.CreateTaskToRemoveVolume(targetWim,delete_dsvm.VolumeRef);
                        deleteType = deleteTaskType.Volume;
                    }
                    else if (delete_dsvm.PartitionRef != null)
                    {
                        // Partition
                        this._recovery.logger.LogMessage("UI: DeletePartition(): Create task to delete a partition...", Logger.LogLevel.VERBOSE);
                        delPart = TaskFactory.CreateTaskToRemovePartition(targetWim,delete_dsvm.PartitionRef);
                        deleteType = deleteTaskType.Partition;
                    }
                    else
                    {
                        // other = Error
                        this._recovery.logger.LogMessage("UI: DeletePartition(): Error: Unable to Create task for delete operation. Both VolumeRef and PartitionRef are set to null.", Logger.LogLevel.ERROR);
                    }

                    if (delPart != null)
                    {
                        TaskState taskState = TaskState.NotTried;

                        // New Try
                         
                        try
                        {
                            // The result of Try is not inspected. Only an exception stops the
                            // operation before the user is asked to confirm.
                            delPart.Try();
                        }
                        catch(Exception ex)
                        {
                             this._recovery.logger.LogMessage("UI: DeletePartition(): Exception caught on 'Try' of delete task.", Logger.LogLevel.ERROR);
                            HandleException(ex, "An exception error occurred during the delete operation.");
                            return 1;
                        }

                        string partName = "";

                        // Label fallback order is partition name, then segment name, then offset
                        // and size. For example, with both names empty, offset 1048576 and size
                        // "500 MB", the text becomes " Offset: 1048576 of size 500 MB".
                        partName = delete_dsvm.PartitionName;
                        if (partName == null || partName.Length == 0)
                            partName = delete_dsvm.Name;
                        if (partName == null || partName.Length == 0)
                            partName = String.Format(" Offset: {0} of size {1}", delete_dsvm.SegmentOffset, delete_dsvm.FriendlySize);
                        
                        string confirmMessage = string.Format(Strings.WimMap_MappingWarning_delete_partition, partName);

                        MessageBoxResult result = MessageBox.Show(confirmMessage, Strings.Warning, MessageBoxButton.OKCancel);

                        if (result != MessageBoxResult.OK)
                        {
                            this._recovery.logger.LogMessage("UI: DeletePartition(): User cancelled the delete task via pop-up.", Logger.LogLevel.VERBOSE);
                            return 2;
                        }

                        // New Do

                        try
                        {
                            this._recovery.logger.LogMessage("UI: DeletePartition(): Calling 'Do' on delete task.", Logger.LogLevel.VERBOSE);
                            // Any state other than Done is reported below as a failed delete, and
                            // the method returns 1.
                            taskState = delPart.Do();
                        }
                        catch(Exception ex)
                        {
                             this._recovery.logger.LogMessage("UI: DeletePartition(): Exception caught on 'Do' of delete task.", Logger.LogLevel.ERROR);
                            HandleException(ex, "An exception error occurred during the delete operation.");
                            return 1;
                        }

                        // check the tasktype done status
                        if (taskState == TaskState.Done)
                        {
                            // The cell's mapped and selected flags are cleared on both the view
                            // model and the border before the rebuild replaces the view models.
                            delete_dsvm.IsMapped = false;
                            delete_dsvm.IsSelected = false;
                            this.prevBorder.IsMapped = false;
                            this.prevBorder.bIsSelected = false;

                            this._recovery.logger.LogMessage("UI: DeletePartition(): Task state has transitioned to Done. Adding task for delete. Then reload VM data...", Logger.LogLevel.VERBOSE);
                            try
                            {
                                // Gory Debugging to help figure out why it breaks down
                                if (delPart == null) this._recovery.logger.LogMessage("UI: DeletePartition(): IV-2068 Error: delPart = null. Unable to add task.", Logger.LogLevel.ERROR);
                                if (Recovery == null) this._recovery.logger.LogMessage("UI: DeletePartition(): IV-2068 Error: Recovery = null. Unable to add task.", Logger.LogLevel.ERROR);
                                if (Recovery.Machines == null) this._recovery.logger.LogMessage("UI: DeletePartition(): IV-2068 Error: Recovery.Machines = null. Unable to add task.", Logger.LogLevel.ERROR);
                                if (_selectedObj == null) this._recovery.logger.LogMessage("UI: DeletePartition(): IV-2068 Error: _selectedObj = null. Unable to add task.", Logger.LogLevel.ERROR);
                                if (_selectedObj?.Volume == null) this._recovery.logger.LogMessage("UI: DeletePartition(): IV-2068 Error: _selectedObj.Volume = null. Unable to add task.", Logger.LogLevel.ERROR);
                                if (prevBorder == null) this._recovery.logger.LogMessage("UI: DeletePartition(): IV-2068 Error: prevBorder = null. Unable to add task.", Logger.LogLevel.ERROR);

                                // The delete task is recorded with type VM, unlike apply tasks, so
                                // it can be undone through the same UndoTask path. The currently
                                // selected image volume, if any, is passed along with the border.
                                Recovery.AddTask(delPart, Recovery.Machines, _selectedObj?.Volume, prevBorder, VMTaskType.VM); // to be deleted
                            }
                            catch (Exception ex)
                            {
                                this._recovery.logger.LogMessage("UI: DeletePartition(): Exception caught during AddTask() of delete task.", Logger.LogLevel.ERROR);
                                HandleException(ex, "An exception error occurred during the delete operation.");
                                return 1;
                            }
                            // The task is recorded before the reload, so the rebuilt cells and
                            // CanUndo reflect the removal. 0 is returned only on this path.
                            ReLoadVMData();
                            return 0;
                        }
                        else if (deleteType == deleteTaskType.Partition)
                        {
                            MessageBox.Show("An error occurred while trying to delete the selected partition. The task was not able to be completed.", "Delete Partition", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        else if (deleteType == deleteTaskType.Volume)
                        {
                            MessageBox.Show("An error occurred while trying to delete the selected volume. The task was not able to be completed.", "Delete Volume", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                    else
                    {
                        // Reached when the selected cell has neither a volume nor a partition, so
                        // no remove task could be created.
                        MessageBox.Show(String.Format(Strings.WimMap_MappingWarning_no_part_or_vol),
                            "Delete Partition/Volume", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                // The message names the operation only if the exception came after deleteType was
                // set. An exception before that uses the general text.
                string deleteMessage = "An exception error occurred during Delete Partition/Volume operation.";

                if (deleteType == deleteTaskType.Partition)
                {
                    deleteMessage = "An exception occurred during the Delete Partition operation";
                }
                else if (deleteType == deleteTaskType.Volume)
                {
                    deleteMessage = "An exception occurred during the Delete Volume operatrion";
                }
                this._recovery.logger.LogMessage(deleteMessage, Logger.LogLevel.ERROR);
                HandleException(ex, deleteMessage);
            }
            return 1;
        }
        #endregion

        #region Map Image To Volume - New version for mapping undo support

        /// <summary>
        /// Convenience overload for callers that do not need the disk and partition numbers; both
        /// out values are discarded.
        /// </summary>
        public void AssignImageToVolume(SegmentBorder seg, ImageVolumeViewModel selectedImage)
        {
            uint junkNum1;
            string junkNum2;
            AssignImageToVolume(seg, selectedImage, out junkNum1, out junkNum2);
        }

        /// <summary>
        /// Maps selectedImage onto the cell seg by confirming and running the trial task that
        /// RecalculateDeviceCellBackgrounds stored on the segment view model. It records the task,
        /// reloads the disks and marks the cell as mapped. Each refusal, cancellation or exception
        /// ends without adding a task.
        /// </summary>
        public void AssignImageToVolume(SegmentBorder seg, ImageVolumeViewModel selectedImage, out uint diskNumber, out string diskPartitionNumber)
        {
            // basic stuff
            diskNumber = 99;
            diskPartitionNumber = "";

            try //Begin to wrap everything in a try block
            {
                
                // -- Local vars for logging purposes
                string backupSet = "z";
                string driveLetter = "z";
                string size = "z";
                string volumeType = "z";
                string partitionStyle = "z";
                string label = "z";

                if (seg != null)
                {
                    // The window height is captured here for later use by DeletePartition.
                    Window window = Window.GetWindow(seg);
                    if (window != null)
                    {
                        double windowHeight = window.ActualHeight;
                        this.recoveryWindowHeight = windowHeight;
                    }
                }

                Recovery.logger.LogMessage("UI: AssignImageToVolume(): Start of function. Map selected image to selected disk segment",Logger.LogLevel.VERBOSE);

                // Get the local vars for logging purposes
                if (selectedImage != null)
                {
                    backupSet = selectedImage.BackupSetName;
                    driveLetter = selectedImage.DriveLetter;
                    size = selectedImage.Size;
                    volumeType = selectedImage.ImageVolumeType.ToString();
                    partitionStyle = selectedImage.PartitionStyle.ToString();
                    label = selectedImage.Label;
                }
                else    // Log error and exit
                {
                    Recovery.logger.LogMessage("UI: AssignImageToVolume(): selectedImage object = null! Returning", Logger.LogLevel.ERROR);
                    MessageBox.Show("Internal error - the selected image is not able to be mapped.",
                                        "Mapping Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // If the border or its DataContext is missing, nothing is mapped, but the closing
                // notifications still run.
                if (seg != null && selectedImage != null && seg.DataContext != null) // Convert CellPanel (DataContext of Border) to match PartitionVM data type of mapped/destination Device
                {
                    DiskSegmentViewModel<uint> seg_dsvm = seg.DataContext as DiskSegmentViewModel<uint>;

                    // -- LOGGING
                    try
                    {
                        string localDeviceLetter = seg_dsvm.VolumeDriveLetter;
                        string localVolumeName = seg_dsvm.VolumeName;
                        
                        string localMachineName = "z";
                        diskNumber = 99;
                        ulong localDiskSize = 0;
                        string friendlyLocalDiskSize = "z";
                        diskPartitionNumber = seg_dsvm.PartitionNumber;

                        // The machine name comes from the volume's own machine if one is set, then
                        // from the recovery target machine, and otherwise keeps the placeholder.
                        if (seg_dsvm.VolumeRef != null && seg_dsvm.VolumeRef.Machine != null && seg_dsvm.VolumeRef.Machine.Name != null && seg_dsvm.VolumeRef.Machine.Name.Length > 0)
                        {
                            IMachine m = seg_dsvm.VolumeRef.Machine;
                            localMachineName = m.Name;
                        }
                        else if (Recovery != null && Recovery.Machines != null && Recovery.Machines.Name != null && Recovery.Machines.Name.Length > 0)
                        {
                            localMachineName = Recovery.Machines.Name;
                        }
                        else
                        {
                            localMachineName = "z";
                        }
                                
                        if (seg_dsvm != null && seg_dsvm.SegmentRef != null && seg_dsvm.SegmentRef.Disk != null)
                        {
                            IDisk localDisk = seg_dsvm.SegmentRef.Disk;
                            diskNumber = localDisk.Number;
                            localDiskSize = localDisk.Size;
                            friendlyLocalDiskSize = MelneRa.TelriRo.RecoveryApp.RecoveryLibrary.Helpers.GetfriendlySize(localDiskSize);
                        }
                        else
                        {
                            diskNumber = 98;
                            localDiskSize = 0;
                            friendlyLocalDiskSize = "z";
                        }

                        string imageInfoMessage =  "  Image Info: backup set name = " + backupSet 
                                                                + "; drive letter = " + driveLetter 
                                                                + "; image size = " + size
                                                                + "; image label = " + label 
                                                                + "; image volume type = " + volumeType 
                                                                + "; image partition style = " + partitionStyle;

                        string diskinfoMessage = "  Disk Info: machine = " + localMachineName 
                                                        + "; disk number = " + diskNumber
                                                        + "; disk size = " + friendlyLocalDiskSize 
                                                        + "; volume drive letter = " + localDeviceLetter 
                                                        + "; volume name = " + localVolumeName;
                        
                        string message = "UI: AssignImageToVolume():" + imageInfoMessage + "    " + diskinfoMessage;
                        
                        Recovery.logger.LogMessage(message, Logger.LogLevel.VERBOSE);
                    }
                    catch
                    {
                        Recovery.logger.LogMessage("UI: AssignImageToVolume(): Error: Caught exception while trying to log wim and disk info to log file.", Logger.LogLevel.VERBOSE);
                    }


                    if (seg_dsvm != null)
                    {
                        try
                        {
                            // check if this location is already mapped and ask for confirmation before remapping
                            if (seg_dsvm.IsMapped)
                            {
                                MessageBoxResult result =  MessageBox.Show(Strings.WimMap_AlreadyMapped_Confirmation, Strings.Warning, MessageBoxButton.OKCancel);
                                if (result != MessageBoxResult.OK)
                                {
                                    Recovery.logger.LogMessage("UI: AssignImageToVolume(): The selected disk segment is already mapped. The user has opted not to remap this segment. Exit function.", Logger.LogLevel.VERBOSE);
                                    _recovery.RemoveTask(seg_dsvm.TryTaskRef ); // Request to remove ImageRecoveryTask from TaskList as it's been cancelled
                                    return; // exit                        
                                }
                                else
                                {
                                    Recovery.logger.LogMessage("UI: AssignImageToVolume(): The selected disk segment is already mapped. The user has opted to remap it", Logger.LogLevel.VERBOSE);
                                }
                            }

                            // A red cell cannot be mapped. Its reasons are joined with Aggregate,
                            // which throws on an empty list. The catch below then reports that
                            // exception instead of this warning.
                            if (seg_dsvm.CurrentState == Cellstate.NotAllowed)
                            {
                                List<string> reasonsList = Helpers.GetReasonNotAllowedStringList(seg_dsvm.TryTaskRef);
                                string reasons = reasonsList.Aggregate((working, next) => working + next);

                                MessageBox.Show(Strings.Operation_Failure + "\n" + reasons, Strings.Warning, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                Recovery.logger.LogMessage("UI: AssignImageToVolume(): The user tried to map to a red segment which isn't allowed. Exit function", Logger.LogLevel.VERBOSE);
                                return;
                            }

                            // A yellow cell needs explicit confirmation. After OK, Confirm is
                            // called unless the task is already Done, and its return value is
                            // ignored because the task's state is re-read below.
                            if (seg_dsvm.CurrentState == Cellstate.NeedsConfirmation)
                            {
                                Recovery.logger.LogMessage("UI: AssignImageToVolume(): The user wants to map to a yellow segment which needs confirmation.", Logger.LogLevel.VERBOSE);
                                List<string> reasonsList = Helpers.GetReasonsNeedsConfirmationStringList(seg_dsvm.TryTaskRef);
                                string reasons = reasonsList.Aggregate((working, next) => working + next);
                                
                                MessageBoxResult result = MessageBox.Show(Strings.Confirmation_Required + "\n" + reasons, Strings.Warning, MessageBoxButton.OKCancel);
                                if (result != MessageBoxResult.OK)
                                {
                                    Recovery.logger.LogMessage("UI: AssignImageToVolume(): The user cancelled the mapping during confirmation.", Logger.LogLevel.VERBOSE);
                                    // do nothing - user has canceled the map assignment
                                    return;
                                }
                                else
                                {
                                    if (seg_dsvm.TryTaskRef.CurrentState != TaskState.Done)
                                    {
                                        // Calls 'Confirm'
                                        // should only get back Ready or NotAllowed or NeedsConfirm but the return value isnt' important
                                        try
                                        {
                                            string theTaskRef = (seg_dsvm.TryTaskRef).ToString();
                                            if (theTaskRef != null)
                                            {
                                                Recovery.logger.LogMessage("UI: AssignImageToVolume(): User confirmed mapping. Calling Confirm method on task ref = {0}", theTaskRef, Logger.LogLevel.VERBOSE);
                                            }
                                            seg_dsvm.TryTaskRef.Confirm();
                                        }
                                        catch (Exception ex)
                                        {
                                            string message1 = "An exception error occurred while doing a Confirm in the AssignImageToVolume() method";
                                            Recovery.logger.LogMessage(message1, Logger.LogLevel.ERROR);
                                            string message2 = "An exception error occurred while trying to map the image to disk";
                                            HandleException(ex, message2);
                                        }
                                    }
                                }
                            }

                            // === NEW TWEAK HERE - TO CATCH UNCAUGHT EXCEPTIONS THROWN BY TASKS.CS -
                            // === Except the exceptions ourselves and set the correct DVM for both ImageVolume and TaskRef objects
                            TaskState state = seg_dsvm.TryTaskRef.CurrentState;

                            // Stays false on the normal path. It is set only just before the early
                            // returns in the catch blocks.
                            bool taskExceptionCaught = false;
                            
                            // Only a Ready task is run. A task still in NeedsConfirmation or
                            // NotAllowed after Confirm falls to the else branch and is only
                            // logged.
                            if (state==TaskState.Ready)
                            {
                                try
                                {
                                    Recovery.logger.LogMessage("UI: AssignImageToVolume(): Calling 'Do' for task {0}", (seg_dsvm.TryTaskRefType).ToString(), Logger.LogLevel.VERBOSE);
                                    state = seg_dsvm.TryTaskRef.Do();
                                }
                                catch (MelneRa.TelriRo.Common.Exceptions.TelriRoException)
                                {
                                    // An TelriRoException from Do() is reported to the user as
                                    // the image already being mapped elsewhere. backupSet is still
                                    // "z" (length 1) when the image carried no name, so the name
                                    // is taken from the target segment's view model, then from the
                                    // image file path, and "?" is shown when only the path is
                                    // missing.
                                    DiskSegmentViewModel<uint> targetSeg_dsvm = prevBorder.DataContext as DiskSegmentViewModel<uint>;
                                    if (backupSet.Length < 2)
                                    {
                                        if (targetSeg_dsvm != null && targetSeg_dsvm.MappedImageVolumeVM != null)
                                        {
                                            backupSet = targetSeg_dsvm.MappedImageVolumeVM.BackupSetName;
                                        }
                                        else if (targetSeg_dsvm != null && targetSeg_dsvm.MappedImageVolume != null)
                                        {
                                            if (targetSeg_dsvm.MappedImageVolume.ImageFile != null && targetSeg_dsvm.MappedImageVolume.ImageFile.Path != null)
                                            {
                                                backupSet = targetSeg_dsvm.MappedImageVolume.ImageFile.Path;
                                            }
                                            else
                                            { backupSet = "?"; }
                                        }
                                        else
                                        { backupSet = "z"; }
                                    }

                                    // Shown for the library's own exception type raised by Do,
                                    // worded as the image already being mapped elsewhere.
                                    string message1 = "The selected image (" + backupSet + ") has already been mapped to a disk partition. Mapping it again is not allowed.";

                                    Recovery.logger.LogMessage("UI: AssignImageToVolume(): Pop-up message:" + message1, Logger.LogLevel.VERBOSE);
                                    MessageBox.Show(message1, "Mapping Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                    // The finally block below still runs on these returns. Because
                                    // Do threw, state still holds the value from before the call,
                                    // so no task is added.
                                    taskExceptionCaught = true;
                                    return;
                                }
                                catch (Exception exRejoin)
                                {
                                    Recovery.logger.LogMessage("UI: AssignImageToVolume(): Unexpected exception at Do() while trying to assign an image to a disk. The operation has failed.", Logger.LogLevel.ERROR);
                                    string message = "An exception error has occurred while trying to assign an image to a disk.\nThe mapping failed.";
                                    HandleException(exRejoin, message);
                                    taskExceptionCaught = true;
                                    return;
                                }
                                finally
                                {
                                    // MappedImageVolumeVM is stored before AddTask and the reload
                                    // because the rebuild copies it from the segment view model
                                    // found through the recorded task's border. After the reload,
                                    // the page becomes ready.
                                    if (state == TaskState.Done)
                                    {
                                        seg_dsvm.MappedImageVolumeVM = selectedImage; // Add wim-specific info to optional identifier member varibable for the DataContext

                                        if (selectedImage != null)
                                        {
                                            Recovery.logger.LogMessage("UI: AssignImageToVolume(): Task state has transitioned to Done. Call AddTask.", Logger.LogLevel.VERBOSE);
                                            Recovery.AddTask(seg_dsvm.TryTaskRef, Recovery.Machines, selectedImage.Volume, seg, VMTaskType.Application);
                                        }

                                        Recovery.logger.LogMessage("UI: AssignImageToVolume(): Task has been added. Reload VM data.", Logger.LogLevel.VERBOSE);
                                        this.ReLoadVMData();
                                        this.OnPropertyChanged("CanAddLocation");
                                        this.OnPropertyChanged("CanUndo");
                                        this.SetReady();
                                    }
                                }
                            }
                            else
                            {
                                Recovery.logger.LogMessage(String.Format("UI: AssignImageToVolume(): ERROR: Trying to call DO() on a task in the wrong state (state = {0})",state.ToString()),Logger.LogLevel.VERBOSE, "DefaultLogger", 49, "Main", "RecovveryWizard/App.cs"); 
                            }

                    
                            // Only a task that reached Done marks the cell mapped and selected.
                            if (seg != null && taskExceptionCaught == false && state == TaskState.Done)
                            {
                                // These flags go on the view model that existed before the reload,
                                // and on the border itself.
                                seg_dsvm.IsSelected = true;
                                seg_dsvm.IsMapped = true;

                                seg.IsMapped = true;
                                seg.bIsSelected = true;
                                Brush bgcolour;
                                bgcolour = null;

                                // The previously selected cell is deselected and its template
                                // colour restored. ClearValue removes the local background so that
                                // the style's value applies again.
                                if (prevBorder != null)
                                {
                                    DiskSegmentViewModel<uint> prevbvm = prevBorder.DataContext as DiskSegmentViewModel<uint>;

                                    if (prevbvm != null)
                                    {
                                        prevbvm.IsSelected = false;
                                        prevBorder.bIsSelected = false;

                                        // Restore the cell colour; removing the darker colour used to indicate it had been mapped to an image
                                        bgcolour = prevbvm.TemplateCellColour;

                                        if (bgcolour == null)
                                        {
                                            prevBorder.ClearValue(Border.BackgroundProperty);
                                        }
                                        else
                                        {
                                            prevBorder.Background = bgcolour;
                                        }
                                    }
                                }

                                bgcolour = seg_dsvm.TemplateCellColour;

                                if (bgcolour == null)
                                {
                                    seg.ClearValue(System.Windows.Controls.Border.BackgroundProperty);
                                    Recovery.logger.LogMessage("UI: AssignImageToVolume(): Cell background color is null", Logger.LogLevel.VERBOSE);
                                }
                                else
                                {
                                    seg.Background = bgcolour;
                                    Recovery.logger.LogMessage("UI: AssignImageToVolume(): Setting cell background color.", Logger.LogLevel.VERBOSE);
                                }

                                // Setting the border through the property raises CanDelete and
                                // CanMap for the newly mapped cell.
                                prevBorder = seg;
                            }
                        }
                        catch (Exception ex)
                        {
                            string message = "UI: AssignImageToVolume(): Exception encountered trying to map the image to disk. (outer exception)";
                            Recovery.logger.LogMessage(message, Logger.LogLevel.ERROR);
                            HandleException(ex, "An exception occurred while trying to map an image to disk.");
                        }
                    }
                    else
                    {
                        Recovery.logger.LogMessage("UI: AssignImageToVolume(): Disk View Model = null. Can't assign image to disk.", Logger.LogLevel.ERROR);
                    }
                }

                // Reached by every path that does not return early, including a mapping that
                // failed only with a log line.
                this.OnPropertyChanged("CanUndo");
                this.OnPropertyChanged("CanMap");
            }
            catch (Exception ex)
            {
                _recovery.logger.LogMessage("UI: AssignImageToVolume(): Exception encountered while mapping an image to disk - caught in outermost exception handler.", Logger.LogLevel.ERROR);

                string message = "Exception encountered while mapping an image to disk";

                HandleException(ex, message);
            }
        }

        #endregion

        #region DoMap and DoUndo - For use with reset button (the UI's undo button that is)

        /// <summary>
        /// Maps the currently selected image row onto the currently selected cell.
        /// </summary>
        public void DoMap()
        {
            Recovery.logger.LogMessage("UI: DoMap(): Calling AssignImageToVolume()", Logger.LogLevel.VERBOSE);

            AssignImageToVolume(this._prevBorder, this.SelectedWimVolume);

            Recovery.logger.LogMessage("UI: DoMap(): Returned from AssignImageToVolume()", Logger.LogLevel.VERBOSE);
        }
        /// <summary>
        /// Same as DoMap, but also passes back the disk number and partition number that
        /// AssignImageToVolume fills while logging.
        /// </summary>
        public void DoMap(out uint diskNumber, out string segmentNumber)
        {
            diskNumber = 99;
            segmentNumber = "";

            Recovery.logger.LogMessage("UI: DoMap(): Calling AssignImageToVolume()", Logger.LogLevel.VERBOSE);

            AssignImageToVolume(this._prevBorder, this.SelectedWimVolume, out diskNumber, out segmentNumber);

            Recovery.logger.LogMessage("UI: DoMap(): Returned from AssignImageToVolume()", Logger.LogLevel.VERBOSE);
        }

        // We can't pass in a tracking number with undo because the tracking number is part of the target partition or segment, which are both
        // tasks being undone.

        public void DoUndo()
        {
            // UndoTask reverses the most recently recorded task and may return the border stored
            // with it. When a border comes back, its flags and its segment view model's flags are
            // cleared. The page becomes not ready once the list is empty, and the disk rebuild
            // re-runs Try so the cell colours match the restored state.
            try
            {
                Recovery.logger.LogMessage("DoUndo(): Start of function. Call UndoTask()", Logger.LogLevel.VERBOSE);
                SegmentBorder seg = Recovery.UndoTask() as SegmentBorder;
                this.OnPropertyChanged("CanAddLocation");

                if (seg != null)
                {
                    seg.bIsSelected = false;
                    seg.IsMapped = false;
                    DiskSegmentViewModel<uint> dsvm = seg.DataContext as DiskSegmentViewModel<uint>;

                    if (dsvm != null)
                    {
                        dsvm.IsMapped=false;
                        dsvm.IsSelected=false;
                    }
                }

                if (Recovery.TaskList == null || Recovery.TaskList.Count <= 0)
                {
                    this._isReady = false;
                }

                // Recalculate the entire Disk.PartitionsVMs object to execute a 'Try' once more
                Recovery.logger.LogMessage("DoUndo(): Calling ReLoadVMData()...",Logger.LogLevel.VERBOSE);
                ReLoadVMData();
                Recovery.logger.LogMessage("DoUndo(): Returned from ReLoadVMData(). Exiting function.", Logger.LogLevel.VERBOSE);
            }
            catch (Exception ex)
            {
                Recovery.logger.LogMessage("DoUndo(): Exception encountered trying to undo the mapping operation.", Logger.LogLevel.ERROR);
                string message = "An exception error occurred while trying to undo the mapping operation.";
                HandleException(ex, message);
            }
        }
        #endregion

        #region Check OS Loaders From BCD Store

        /// <summary>
        /// Returns true only when the target machine's BCD store reports at least one OS loader. A
        /// missing recovery, machine or store gives false without a message. An exception from
        /// GetOSLoaders is shown to the user and also ends in false, because osLoaders stays null.
        /// </summary>
        public bool CheckAtLeastOneOSLoadersFromBCDStore()
        {
            _recovery.logger.LogMessage("UI: CheckAtLeastOneOSLoadersFromBCDStore(): User clicked thr Next button on Wim map page. Calling GetOSLoaders().", Logger.LogLevel.VERBOSE);
            IBCDApplication[] osLoaders = null;
            if (_recovery != null && _recovery.Machines != null && _recovery.Machines.BCDStore != null)
            {
                try
                {
                    osLoaders = _recovery.Machines.BCDStore.GetOSLoaders();
                }
                catch (Exception ex)
                {
                    _recovery.logger.LogMessage("UI: CheckAtLeastOneOSLoaderFromBCDStore(): Exception Error thrown by GetOSLoaders", Logger.LogLevel.FATAL);
                    HandleException(ex, "Exception error while getting OS Loaders from BCD Store.");
                }
                
                if (osLoaders != null && osLoaders.Length > 0)
                {
                    _recovery.logger.LogMessage("UI: CheckAtLeastOneOSLoadersFromBCDStore(): Found {0} OS Loaders. OK to leave wim map page and go to next page.", osLoaders.Length, Logger.LogLevel.VERBOSE);
                    return true;
                }

                if (osLoaders == null)
                {
                    _recovery.logger.LogMessage("UI: CheckAtLeastOneOSLoadersFromBCDStore(): Error: OSLoaders = null. Stay on wim map page", Logger.LogLevel.ERROR);
                }
                else _recovery.logger.LogMessage("UI: CheckAtLeastOneOSLoadersFromBCDStore(): Didn't find any OS Loaders. Stay on wim map page.", Logger.LogLevel.VERBOSE);
            }
            return false;
        }
        #endregion

        #region Exception Handler
        /// <summary>
        /// Logs the exception message, every inner exception message and the current stack as a
        /// fatal entry. A dialog is shown only when msgBoxMessage is non-empty, with the
        /// exception's own message appended after it when that message is not empty.
        /// </summary>
        private void HandleException(Exception ex, String msgBoxMessage)
        {
            string message1 = "";
            string message2 = "";
            string message3 = "";

            StackTrace st = new StackTrace();
            if (st != null)
            {
                message3 = "Stack trace : " + st.ToString();
            }

            if (ex != null)
            {
                message1 = ex.Message;
                // For example, a chain of outer, inner and innermost exceptions adds two "Inner
                // exception" parts, in order from outer to inner.
                for (Exception e = ex.InnerException; e != null; e = e.InnerException)
                {
                    message2 += " Inner exception : ";
                    message2 += e.Message;
                }
            }
            string message = "Exception error in UI on image mapping page: " + message1 + "  " + message2 + "  " + message3;
            _recovery.logger.LogMessage(message, Logger.LogLevel.FATAL);
            Console.WriteLine(message);
            if (msgBoxMessage != null && msgBoxMessage.Length > 0)
            {
                
                if (ex.Message.Length > 0)
                {
                    msgBoxMessage = msgBoxMessage + "\nSpecific error was: " + ex.Message;
                }
                MessageBox.Show(msgBoxMessage, "Exception Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion
    }
}
