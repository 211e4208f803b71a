using MelneRa.TelriRo.RecoveryApp.PlatformModel;
using MelneRa.TelriRo.Common;
using System.Xml;

namespace MelneRa.TelriRo.RecoveryApp.Tasks
{
    /// <summary>
    /// States a task moves through. NotAllowed is fatal and the task cannot be tried again.
    /// Cancelled and Undone may be tried again. Done may still be undone until Commit.
    /// </summary>
    public enum TaskState
    {
        /// <summary>
        /// NotTried is value zero, so a default TaskState means the task has not been tried yet.
        /// </summary>
        NotTried,
        Ready,      // ready to be tried        
        NeedsConfirmation, // can be tried only after confirmation by user
        NotAllowed, // not allowed to be tried.  State is fatal for the task and it can not be tried.
        Cancelled, // tried, but canceled prior to "Do" -- it won't be done and may be tried again.
        Done, // tried and done.  All items have been done.  Staging has been created, but no final commit has been made. It may be undone.  Reapplying this task to the same target has no effect.
        Undone, // tried, done and then undone -- if staging has been created, it is now deleted.  Reapplying this task to the same target may attempt to redo the actions.
        Committed, // The task has been committed.
        Failed // The task was attempted, but failed.
    }

    
    // These enumerations mirror the IMachineTask COM interface States.
    public enum ReasonNotAllowed
    {
        /// <summary>
        /// None is value zero and so the default of an uninitialised field. Values are numbered
        /// implicitly by position and are said to mirror a COM interface, so inserting or
        /// reordering members shifts every later number; add new members at the end.
        /// </summary>
        None,                                   // No Reason 
        SubtaskNotAllowed,                      // A Subtask is not allowed 
        TargetNotEmpty,                         // The target volume is not empty 
        NullTarget,                             // The task has a null target machine configured - it is invalid. 
        SystemVolumeRestoreNotSupported,        // The system partition can not be targeted for restore 
        NoSystemVolumeFound,                    // We did not find the system volume on the machine 
        BootVolumeFirmwarePartitionStyleConflict, // The firmware type and partition style are in conflict with the selected boot volume.  Can not restore.
        FirmwareNotRecognized,                  // Resulting boot configuration does not use any known TelriRo firmware type 
        CannotBootFromRawDisk,                  // A volume can not be recorded from a raw or RAID disk 
        VolumeLargerThanTarget,                 // The target volume is too small 
        InsufficientFreeSpaceOnDisk,            // There is insufficient free space on the disk, even though the disk layout might permit fitting the volume 
        InsufficientFreeSpaceOnDiskAtRequestedOffset, // The selected volume does not fit at the requested offset on the disk 
        NonDeletableVolumeEFI,                  // We can not delete EFI volumes.
        NonDeletableVolumeMSR,                  // We can not delete Microsoft System Reserved (MSR) volumes.
        NonDeletableVolumeProtectiveMBR,        // We can not delete Protective MBR volumes.
        NonDeleteableVolumeOEM,		            // We can not delete OEM volumes.
        NonDeleteableVolumeLDM,		            // We can not delete LDM metadata volumes.
        NonDeleteableVolumeGPTRequiredAttributeSet, // We can not delete GPT required (attribute set) metadata volumes.
        NonDeleteableVolumeRecovery,            // We will not remove Windows Recovery volumes, even though there does not seem to be a Windows Installation present on the selected machine.
        PriorTaskStepFailure,                   // This task is bypassed due to the failure of a prior task step within this task.
        CannotRemoveExistingBootManager,        // An exisitng boot manager was found and can not be removed.
        NoOSLoaderPresent,                      // A boot manager was found and no OS loader entries were located.
        NoOSLoadersSelectedForBooting,          // Multiple OS loader entries were located, however the task has no selected OS loaders to boot.
        DriveLetterConflictNoAvailableLetter,   // We could not fix a drive letter conflict.
        RestoreOnlySupportedForFixedMedia,      // TelriRo only supports raw volume restore on a disk if it is stored on fixed media.
        RestoreOnlySupportedOnExistingVolumeForDynamicDisk, // TelriRo only supports raw volume restore on dynamic disks if it is to a volume that already exists on the disk (OS may not support creating dynamic volume geometry programmatically.)
        RestoreNotSupportedToUninitializedDisk, // TelriRo only supports raw volume restore on uninitialized disks if the disk is flagged as TelriRo supported.
        VolumeIncludesImageStore,               // The volume includes the image store we're using now and can not be restored.
    }

    // These enumerations mirror the IMachineTask COM interface States.
    public enum ReasonNeedsConfirmation
    {
        /// <summary>
        /// None is value zero and the default for this enum. Numbering is positional as in
        /// ReasonNotAllowed, so new members go at the end to keep the mirrored values aligned.
        /// </summary>
        None,                                   // No Reason 
        BootSequenceChange,                     // A change to the boot sequence was detected. 
        SubtaskNeedsConfirmation,               // A Subtask needs confirmation 
        DriveLetterConflict,                    // The drive letter is in conflict with one in use.  The user must accept reassignment of one of the conficting drive letters. 
        DriveLetterChangeOrphanMountPoint,      // A change of drive letter will orphan mount points that use it.  Mounted volumes from conflicting disks have thier paths on other conflicting mounted volumes.  You must confirm destruction of mount points. 
        WindowsREPartition,                     // Windows RE has been detected on the disk.  Use caution in replacing this disk and confirm this task. 
        NonWindowsOSPartition,                  // Non-Windows OS volume found - i.e. Linux or OpenSolaris.  Proceed with caution -- this tool is optimized for Windows
        DestructiveChange,                      // A change was detected that could cause serious data loss to the existing machine i.e. deleting partitions. 
    }

    // These enumerations mirror the IMachineTask COM interface States.
    public enum ReasonCommitFailed
    {
        /// <summary>
        /// Unknown is value zero, so an unset ReasonCommitFailed reads as an unknown failure rather
        /// than as success. New members go at the end so existing numbers stay stable.
        /// </summary>
        Unknown,                                // The error is unknown but there is some kind of failure
        GeneralVLError,                         // a runtime VL error
        GeneralSystemError,                     // another grumbling system error
        NotImplemented,                         // Not implemented yet
        ImproperlyConfiguredTask,               // The task is improperly configured
        Win32Error,                             // A win32 error
        COMError,                               // A COM error
    }

    /// <summary>
    /// Represents a unit of work - usually one that makes changes to the disk layout
    /// of the machine it is configured against.  These are atomic units of work that
    /// are cancelable prior to Do, fully undone by undo (refused until done), and all of
    /// which are committed together in the final Commit stage.  Committing a task releases
    /// and other machine resources.
    /// </summary>
    public interface ITask
    {
        IMachine Machine { get; }
        TaskState CurrentState { get; }

        /// <summary>
        /// Each reason list explains one state: NotAllowed, NeedsConfirmation or Failed. A task
        /// with a composite reason such as SubtaskNotAllowed gets the details from its children.
        /// </summary>
        ReasonNotAllowed[] GetReasonsNotAllowed();
        ReasonNeedsConfirmation[] GetReasonsNeedsConfirmation();
        ReasonCommitFailed[] GetReasonsCommitFailed();

        /// <summary>
        /// Try settles whether the task is Ready, NeedsConfirmation or NotAllowed without changing
        /// the machine. Callers check the returned state before calling Do.
        /// </summary>
        TaskState Try();
        /// <summary>
        /// Do stages the change and leaves it uncommitted, so Undo or Cancel can still discard it.
        /// Doing an already Done task again on the same target has no effect.
        /// </summary>
        TaskState Do();
        /// <summary>
        /// Undo is refused until the task is Done. Any staging that was created is deleted.
        /// </summary>
        TaskState Undo();
        /// <summary>
        /// Cancel applies only before Do. A cancelled task can be tried again.
        /// </summary>
        TaskState Cancel();

        /// <summary>
        /// Confirm is the user's acceptance of the reasons returned by GetReasonsNeedsConfirmation.
        /// </summary>
        TaskState Confirm();
        /// <summary>
        /// All tasks are committed together in the final stage. The committer is the party entitled
        /// to change the physical machine state.
        /// </summary>
        TaskState Commit( ITaskCommitter taskCommitter );

        /// <summary>
        /// Children are subtasks whose states roll up into this task's reasons.
        /// </summary>
        ITask[] GetChildren();

        /// <summary>
        /// These queries return the tasks in each state, including subtasks, so a caller can show
        /// each blocking task.
        /// </summary>
        ITask[] GetTasksNotAllowed();
        ITask[] GetTasksNeedingConfirmation();
        ITask[] GetFailedTasks();
        ITask[] GetAllTasks();    
    }

    /// <summary>
    /// Provides an interface for a caller that is entitled to alter the physical state of the machine.
    /// </summary>
    public interface ITaskCommitter
    {
        /// <summary>
        /// Called during Commit to apply one task's staged changes to the machine.
        /// </summary>
        void ApplyChanges( ITask task );
    }

    /// <summary>
    /// Records a transcript of one task's activity as XML.
    /// </summary>
    public interface ITaskListener
    {
        XmlDocument Transcript { get; }
        ITask Task { get; }
        bool IsListening { get; }
        /// <summary>
        /// Starts recording for the given task. IsListening reports whether recording is active
        /// until StopListening.
        /// </summary>
        void StartListeningTo( ITask task );
        void StopListening();
    }
}
