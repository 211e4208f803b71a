using System;
using System.Text;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;

namespace MelneRa.TelriRo.RecoveryApp.Tasks
{
  /// <summary>
  /// Change the drive letter on a volume.
  /// </summary>
  public class TaskSetVolumeDriveLetter : TaskBase
  {
    /// <summary>
    /// Function which returns the target volume.
    /// </summary>
    private Func<IVolume> targetFunc;

    /// <summary>
    /// Target volume from which the target NT device was obtained.
    /// </summary>
    private IVolume targetVolume = null;

    /// <summary>
    /// Drive letter to set on the target volume at the time this tasks was created.
    /// This is used to undo the operation.
    /// </summary>
    private string originalDriveLetter = string.Empty;

    /// <summary>
    /// Drive letter to set on the volume rather than the one being restored.
    /// </summary>
    private string newDriveLetter;

    /// <summary>
    /// Construct a task for changing the drive letter on a volume.
    /// </summary>
    /// <param name="volumeToRestore">Volume we want to restore.</param>
    /// <param name="target">Volume into which the image will be written.</param>
    /// <param name="newDriveLetter">New drive letter to set.</param>
    /// <param name="machine">Plaform model on which we are working.</param>
    public TaskSetVolumeDriveLetter(IImageVolume volumeToRestore, IVolume target, string newDriveLetter, IMachine machine) : base(volumeToRestore, machine)
    {
      // The fixed target is wrapped in a function so both constructors share one lookup path
      // through Target.
      this.targetFunc = () => { return target; };
      this.targetVolume = null;
      this.newDriveLetter = newDriveLetter;
      this.originalDriveLetter = string.Empty;
    }

    /// <summary>
    /// Construct a task for user delayed target specification.
    /// </summary>
    /// <param name="volumeToRestore">Volume we want to restore.</param>
    /// <param name="target">Target function.</param>
    /// <param name="newDriveLetter">New drive letter to set on the volume.</param>
    /// <param name="machine">Plaform model on which we are working.</param>
    /// <param name="scratchPad">Temporary workspace for determining if allowed.</param>
    internal TaskSetVolumeDriveLetter(IImageVolume volumeToRestore, Func<IVolume> target, string newDriveLetter, IMachine machine, IMachine scratchPad) : base(volumeToRestore, machine, scratchPad)
    {
      // The target is read through the function each time, so it can resolve to a volume produced
      // by an earlier task step.
      this.targetFunc = target;
      this.targetVolume = null;
      this.newDriveLetter = newDriveLetter;
      this.originalDriveLetter = string.Empty;
    }

    /// <summary>
    /// Target volume on which we wish to set the drive letter.
    /// </summary>
    public IVolume Target
    {
      get
      {
        return this.targetFunc();
      }
    }

    /// <summary>
    /// The drive letter set on the target volume at the time this task was created.
    /// </summary>
    public string OriginalDriveLetter
    {
      get
      {
        return this.originalDriveLetter;
      }
    }

    /// <summary>
    /// Driver letter to set on the target volume rather than the one being restored.
    /// </summary>
    public string NewDriveLetter
    {
      get
      {
        return this.newDriveLetter;
      }
    }

    /// <summary>
    /// Check that this task can be performed.
    /// </summary>
    /// <returns>True if allowed.</returns>
    internal override bool CheckAllowed()
    {
      try
      {
        // Each Target read calls the function again; later uses here do not go through the cached
        // targetVolume.
        this.targetVolume = this.Target;
        // A missing target means an earlier step gave no volume, so the task is refused instead of
        // throwing.
        if (null == this.Target)
        {
          this.AddReasonNotAllowed(ReasonNotAllowed.PriorTaskStepFailure);
          return false;
        }
        // The letter is captured when checking, not in the constructor, so undo restores the
        // letter seen at check time.
        this.originalDriveLetter = this.Target.DriveLetter;
        if (null == this.ScratchPad)
        {
          // A scratch pad is cloned lazily so the change is tried on a copy and the real machine
          // is left untouched until DoTask.
          this.ScratchPad = this.Machine.Clone();
        }
        IVolume matchingVolume = DiskManagementUtility.FindMatchingVolumeIn(this.Target, this.ScratchPad);
        if (null == matchingVolume)
        {
          throw new Common.Exceptions.TelriRoException("Unable to find target volume in task workspace.");
        }
        // The letter is applied to the scratch copy so later tasks checked against it see the new
        // letter.
        matchingVolume.DriveLetter = this.newDriveLetter;
        return true;
      }
      catch (Common.Exceptions.TelriRoException)
      {
        throw;
      }
      catch (Exception e)
      {
        throw new Common.Exceptions.UnexpectedExceptionCaughtException("Checking if a volume drive letter change is allowed.", e);
      }
    }

    /// <summary>
    /// Check whether this task or one of its children needs confirmation.
    /// </summary>
    /// <returns>True if confirmation is needed.</returns>
    internal override bool CheckNeedsConfirmation()
    {
      foreach (ITask t in this.GetChildren())
      {
        if (TaskState.NeedsConfirmation == t.CurrentState)
        {
          return true;
        }
      }
      return this.NeedsConfirmation;
    }

    /// <summary>
    /// Execute the task.
    /// </summary>
    internal override void DoTask()
    {
      try
      {
        // The target is looked up again in the real machine because it may be an object from a
        // scratch copy.
        IVolume theTargetVol = DiskManagementUtility.FindMatchingVolumeIn(this.Target, this.Machine);
        if (null == theTargetVol)
        {
          throw new Common.Exceptions.TelriRoException("Unable to find target volume in the platform model.");
        }
        theTargetVol.DriveLetter = this.newDriveLetter;
      }
      catch (Common.Exceptions.TelriRoException)
      {
        throw;
      }
      catch (Exception e)
      {
        throw new Common.Exceptions.UnexpectedExceptionCaughtException("Changing the drive letter on a volume.", e);
      }
    }

    /// <summary>
    /// Undo the task.
    /// </summary>
    internal override void UndoTask()
    {
      try
      {
        // No null check here, so a missing volume throws and is wrapped as an unexpected
        // exception.
        IVolume theTargetVol = DiskManagementUtility.FindMatchingVolumeIn(this.Target, this.Machine);
        theTargetVol.DriveLetter = this.originalDriveLetter;
      }
      catch (Common.Exceptions.TelriRoException)
      {
        throw;
      }
      catch (Exception e)
      {
        throw new Common.Exceptions.UnexpectedExceptionCaughtException("Undoing a volume drive letter change.", e);
      }
    }

    /// <summary>
    /// Cancel the task.
    /// </summary>
    internal override void CancelTask()
    {
      // nothing
    }

    /// <summary>
    /// Confirm the task.
    /// </summary>
    internal override void ConfirmTask()
    {
      // nothing
    }

    /// <summary>
    /// Configuration of the current task in a non i18n string.
    /// </summary>
    /// <returns>Configuration.</returns>
    internal override string CurrentConfiguration()
    {
      try
      {
        StringBuilder s = new StringBuilder();
        s.Append("Volume to restore : ");
        // Every null step is printed as text so the configuration string can be built for a task
        // that is only partly set up.
        if (null == this.VolumeToRestore)
        {
          s.Append("(NULL)");
        }
        else if (string.IsNullOrEmpty(this.VolumeToRestore.DriveLetter))
        {
          s.Append("drive letter is null or empty");
        }
        else
        {
          s.Append(this.VolumeToRestore.DriveLetter);
        }
        s.Append("  Target volume : ");
        if (null == this.Target)
        {
          s.Append("(NULL)");
        }
        else if (null == this.Target.NTDevice)
        {
          s.Append("NT device is (NULL)");
        }
        else if (string.IsNullOrEmpty(this.Target.NTDevice.Name))
        {
          s.Append("NT device name is null or empty");
        }
        else
        {
          s.Append(this.Target.NTDevice.Name);
        }
        s.Append("  Original drive letter : ");
        if (string.IsNullOrEmpty(this.originalDriveLetter))
        {
          s.Append("null or empty");
        }
        else
        {
          s.Append(this.OriginalDriveLetter);
        }
        s.Append("  New drive letter : ");
        if (string.IsNullOrEmpty(this.newDriveLetter))
        {
          s.Append("null or empty");
        }
        else
        {
          s.Append(this.NewDriveLetter);
        }
        return s.ToString();
      }
      catch (Common.Exceptions.TelriRoException)
      {
        throw;
      }
      catch (Exception e)
      {
        throw new Common.Exceptions.UnexpectedExceptionCaughtException("Retrieving current configuration for task.", e);
      }
    }
  }
}
