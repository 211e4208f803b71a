using System;
using System.Text;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;

namespace MelneRa.TelriRo.RecoveryApp.Tasks
{
  /// <summary>
  /// Task for writing an image to a volume.
  /// </summary>
  public class TaskWriteImageToVolume : TaskBase
  {
    /// <summary>
    /// Function which returns the target volume.
    /// </summary>
    private Func<IVolume> targetFunc;

    /// <summary>
    /// Target volume from which the target NT device was obtained.
    /// </summary>
    private IVolume targetVolume = null;

    #region constructors

    /// <summary>
    /// Construct a task for writing an image to a volume.
    /// </summary>
    /// <param name="volumeToRestore">Volume we want to restore.</param>
    /// <param name="target">Volume into which the image will be written.</param>
    /// <param name="machine">Plaform model on which we are working.</param>
    public TaskWriteImageToVolume(IImageVolume volumeToRestore, IVolume target, IMachine machine) : base(volumeToRestore, machine)
    {
      // The fixed target is wrapped in a function so both constructors share one lookup path
      // through Target.
      this.targetFunc = () => { return target; };
      this.targetVolume = null;
    }

    /// <summary>
    /// Construct a task for user delayed target specification.
    /// </summary>
    /// <param name="volumeToRestore">Volume we want to restore.</param>
    /// <param name="target">Target function.</param>
    /// <param name="machine">Plaform model on which we are working.</param>
    /// <param name="scratchPad">Temporary workspace for determining if allowed.</param>
    internal TaskWriteImageToVolume(IImageVolume volumeToRestore, Func<IVolume> target, IMachine machine, IMachine scratchPad) : base(volumeToRestore, machine, scratchPad)
    {
      this.targetFunc = target;
      this.targetVolume = null;
    }

    #endregion // constructors

    #region properties

    /// <summary>
    /// Target volume to which we wish to apply an image.
    /// </summary>
    public IVolume Target
    {
      get
      {
        return this.targetFunc();
      }
    }

    #endregion // properties

    #region task processing support

    /// <summary>
    /// Check that this task can be performed.
    /// </summary>
    /// <returns>True if allowed.</returns>
    internal override bool CheckAllowed()
    {
      try
      {
        this.targetVolume = this.Target;
        if (null == this.Target)
        {
          this.AddReasonNotAllowed(ReasonNotAllowed.PriorTaskStepFailure);
          return false;
        }
        // The checks run against a scratch clone so earlier tasks' changes to it are seen without
        // touching the real machine.
        if (null == this.ScratchPad)
        {
          this.ScratchPad = this.Machine.Clone();
        }
        IVolume matchingVolume = DiskManagementUtility.FindMatchingVolumeIn(this.Target, this.ScratchPad);
        if (null == matchingVolume)
        {
          throw new Common.Exceptions.TelriRoException("Unable to find target volume in task workspace.");
        }

        // need to see if the confirm remove or overwrite flag should be set on the task
        ReasonNeedsConfirmation reQ;
        // Confirmation is recorded apart from the allowed result and does not make the task
        // refused.
        if (TasksUtility.RemoveOrOverwriteNeedsConfirmationFor(matchingVolume, out reQ))
        {
          this.AddReasonNeedsConfirmation(reQ);
        }

        // Every check below runs and adds its reason, so the user gets all reasons at once rather
        // than only the first.
        bool allowed = true;

        // check the target size here
        ulong vUsed = this.VolumeToRestore.Used;
        ulong vTotal = matchingVolume.Size;
        // Only the used space of the image must fit; for example 40 used fits a 60 target even if
        // the image volume is 100.
        if (vUsed > vTotal)
        {
          this.AddReasonNotAllowed(ReasonNotAllowed.VolumeLargerThanTarget);
          allowed = false;
        }

        ReasonNotAllowed nff;
        // Force skips only the protected-partition check; the size and boot checks still apply.
        if (false == this.Force)
        {
          if (false == TasksUtility.RemoveOrOverwriteAllowedFor(matchingVolume, out nff))
          {
            this.AddReasonNotAllowed(nff);
            allowed = false;
          }
        }
        ReasonNotAllowed r;
        if (this.VolumeToRestore.ImageVolumeType == ImageVolumeType.Boot)
        {
          // Boot is judged against the scratch machine, whose firmware is the same as the real one
          // it was cloned from.
          if (false == TasksUtility.BootAllowedFor(this.ScratchPad, matchingVolume, out r))
          {
            this.AddReasonNotAllowed(r);
            allowed = false;
          }
        }
        return allowed;
      }
      catch (Common.Exceptions.TelriRoException)
      {
        throw;
      }
      catch (Exception e)
      {
        throw new Common.Exceptions.UnexpectedExceptionCaughtException("Checking if applying an image to a volume is allowed.", e);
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
    /// 
    /// Nothing to do because the task does not execute "real" platform model machine actions.
    /// </summary>
    internal override void DoTask()
    {
      // nothing to do
    }

    /// <summary>
    /// Nothing - this task does not actually do anything meaningful with regards to the "real" platform model machine.
    /// </summary>
    internal override void UndoTask()
    {
      // nothing to do
    }

    /// <summary>
    /// Cancel the task.
    /// </summary>
    internal override void CancelTask()
    {
      // nothing to do
    }

    /// <summary>
    /// Confirm the task.
    /// </summary>
    internal override void ConfirmTask()
    {
      // nothing to do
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
        s.Append("  Size : ");
        s.Append(null == this.VolumeToRestore ? "(NULL)" : this.VolumeToRestore.Size.ToString());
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
        s.Append("  Size : ");
        s.Append(null == this.Target ? "(NULL)" : this.Target.Size.ToString());
        s.Append("  Win32 path : ");
        if (null == this.Target)
        {
          s.Append("(NULL)");
        }
        else if (string.IsNullOrEmpty(this.Target.Win32Path))
        {
          s.Append("win32 path is null or empty");
        }
        else
        {
          s.Append(this.Target.Win32Path);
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

    #endregion // task processing support
  }
}
