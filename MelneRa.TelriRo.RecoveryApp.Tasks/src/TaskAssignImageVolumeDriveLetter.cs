using System;
using System.IO;
using System.Text;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;


namespace MelneRa.TelriRo.RecoveryApp.Tasks
{
	/// <summary>
	/// This task copies the image volume's drive letter to the target volume.  If the target has
	/// an alternative existing drive letter assigned, it's drive letter will be first 
	/// re-assigned to the next availble drive letter.
	/// </summary>
	public class TaskAssignImageVolumeDriveLetter : TaskBase
	{
		Func<IVolume>	targetFunc;
		IVolume targetVolume;

		/// <summary>
		/// Create an instance of the task that will copy the image volume's drive letter to the 
		/// target volume.
		/// </summary>
		/// <param name="volumeToRestore">The volume that will be restored by the recovery process.  The volume's
		/// drive letter will be copied to the target volume.</param>
		/// <param name="target">The volume to be assigned the image's drive letter.</param>
		/// <param name="machine">The platform model the task will be applied to.</param>
		public TaskAssignImageVolumeDriveLetter(IImageVolume volumeToRestore, IVolume target, IMachine machine) : 
			base(volumeToRestore, machine)
		{
			// The public constructor wraps a fixed volume in a function so both constructors
			// resolve the target the same way, late, through Target.
			this.targetFunc = () => {return target;};
			targetVolume = null;
		}

		/// <summary>
		/// Create an instance of the task that will copy the image volume's drive letter to the 
		/// target volume.
		/// </summary>
		/// <param name="volumeToRestore">The volume that will be restored by the recovery process.  The volume's
		/// drive letter will be copied to the target volume.</param>
		/// <param name="target">The volume to be assigned the image's drive letter.</param>
		/// <param name="machine">The platform model the task will be applied to.</param>
        /// <param name="scratchPad">A Machine model used to test out the task before attempting to applying it to the destination machine.</param>
		internal TaskAssignImageVolumeDriveLetter(IImageVolume volumeToRestore, Func<IVolume> target, IMachine machine, IMachine scratchPad) : 
			base(volumeToRestore, machine, scratchPad)
		{
			this.targetFunc = target;
			targetVolume = null;
		}

		#region 
		/// <summary>
		/// The target volume.
		/// </summary>
		public IVolume Target 
		{
			get {return this.targetFunc();}
		}

		/// <summary>
		/// Check if the drive letter copying task can be applied to the workspace.
		/// </summary>
		/// <returns>True if the task can be applied.</returns>
		internal override bool CheckAllowed()
		{
            try        // cleanup exceptions
            {
                // The target is resolved at check time, because an earlier task may be what
                // creates it.
                targetVolume = Target; 
                if (targetVolume == null)
                {
                    this.AddReasonNotAllowed(ReasonNotAllowed.PriorTaskStepFailure);
                    return false;
                }

                if (this.ScratchPad == null)
                {
                    // All planned changes go to a clone first, so the real machine model is left
                    // alone until the subtasks are carried out.
                    this.ScratchPad = this.Machine.Clone();
                }

                IVolume scratchTarget = DiskManagementUtility.FindMatchingVolumeIn(this.targetVolume, this.ScratchPad);
                if (scratchTarget == null)
                {
                    throw new TelriRoException("Unable to find target volume in scratch workspace.");
                }

                string newDriveLetter = this.VolumeToRestore.DriveLetter;
                if (!String.IsNullOrEmpty(newDriveLetter))
                {
                    // Normalise a bare letter to the "X:\" form used for volume drive letters, for
                    // example "D" becomes "D:" and then "D:\".
                    if (newDriveLetter.Length < 2)
                        newDriveLetter = newDriveLetter + ":";
                    if (newDriveLetter.Length < 3)
                        newDriveLetter = newDriveLetter + "\\";
                }

                // An empty or null letter can still reach this comparison, so a target that has no
                // letter while the backup had none is left as it is.
                if (newDriveLetter == scratchTarget.DriveLetter)
                    return true;        // no change needed

                // The spare letter is chosen before any reassignment, so a conflicting volume and
                // any mount points moved off the old letter get the same letter.
                string nextDriveLetter = NextDriveLetter();
                IVolume[] scratchVolumes = this.ScratchPad.GetVolumes();

                // see if any volumes already use the restore volume's drive letter, reassign them to next drive letter
                if (!String.IsNullOrEmpty(newDriveLetter))
                {
                    foreach (IVolume scratchVolume in scratchVolumes)
                    {
                        // The comparison ignores case. Only the first conflicting volume is moved,
                        // because the loop breaks after scheduling its changes.
                        if (!String.IsNullOrEmpty(scratchVolume.DriveLetter) && (scratchVolume.DriveLetter.ToLower() == newDriveLetter.ToLower()))
                        {
                            // Fails only when no letter from C to Z is free for the volume holding
                            // the wanted letter.
                            if (String.IsNullOrEmpty(nextDriveLetter))
                            {
                                this.AddReasonNotAllowed(ReasonNotAllowed.DriveLetterConflictNoAvailableLetter);
                                return false;
                            }

                            Func<IVolume> currentVolumeGetter = () => { return scratchVolume; };
                            AddSubtask(new TaskSetVolumeDriveLetter(this.VolumeToRestore, currentVolumeGetter, nextDriveLetter, this.Machine, this.ScratchPad));

                            AddReasonNeedsConfirmation(ReasonNeedsConfirmation.DriveLetterConflict);

                            // update BCD
                            AddSubtask(new TaskSetBCDApplicationDeviceRoot(this.VolumeToRestore, nextDriveLetter, newDriveLetter, this.Machine, this.ScratchPad));
                            break;
                        }
                    }
                }

                // reassign the volume to the restore drive letter
                Func<IVolume> scratchTargetVolumeFunc = () => { return scratchTarget; };
                // This subtask is added after the conflicting volume is moved, so the wanted
                // letter is already free when the target takes it.
                AddSubtask(new TaskSetVolumeDriveLetter(this.VolumeToRestore, scratchTargetVolumeFunc, newDriveLetter, this.Machine, this.ScratchPad));

                if (!String.IsNullOrEmpty(scratchTarget.DriveLetter))
                {
                    // update any volumes with mount points to the target volume to use the restored volume's drive letter
                    foreach (IVolume scratchVolume in scratchVolumes)
                    {
                        string[] mountPoints = scratchVolume.GetMountPoints();
                        foreach (string mountPoint in mountPoints)
                        {
                            // Mount points on the target's current letter move with it to the
                            // restored volume's letter.
                            if (mountPoint.StartsWith(scratchTarget.DriveLetter))
                            {
                                string newMountPoint = mountPoint.Replace(scratchTarget.DriveLetter, newDriveLetter);
                                Func<IVolume> currentVolumeGetter = () => { return scratchVolume; };
                                AddSubtask(new TaskUpdateVolumeMountPoint(
                                    currentVolumeGetter,
                                    mountPoint,
                                    newMountPoint,
                                    this.Machine, this.ScratchPad) );
                            }
                        }
                    }
                }

                // The subtasks are tried against the scratch model, and their result decides
                // whether the whole assignment is allowed.
                return this.TrySubtasks();
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new UnexpectedExceptionCaughtException("Checking if applying the drive letter from an image backup is allowed.", e);
            }
		}

		/// <summary>
		/// Check if the task still requires user confirmation.
		/// </summary>
		/// <returns>True if the task still requires user confirmation.</returns>
		internal override bool CheckNeedsConfirmation()
		{
			// This task does nothing by itself, so it needs confirmation while any child does, or
			// when it flagged a letter conflict itself.
			foreach(ITask t in this.GetChildren())
			{
                if (t.CurrentState == TaskState.NeedsConfirmation)
                    return true;
			}
            return this.NeedsConfirmation;
		}

		/// <summary>
		/// Perform the copy the image volume's drive letter to the target volume.
		/// </summary>
		internal override void DoTask()
		{
			// this task does nothing on it's own but manage the sub tasks
		}

		/// <summary>
		/// Undo a performed copying of the restored volume's drive letter 
		/// to the target volume.
		/// </summary>
		internal override void UndoTask()
		{
			// this task does nothing on it's own but manage the sub tasks
		}

		/// <summary>
		/// Cleanup tasks that is no longer needed.
		/// </summary>
		internal override void CancelTask()
		{
		}

		/// <summary>
		/// Cleanup tasks that is no longer needed.
		/// </summary>
		internal override void ConfirmTask()
		{
		}

		/// <summary>
		/// A description of the parameter/actions this task intends to execute on
		/// the workspace.  
		/// </summary>
		/// <returns></returns>
		internal override string CurrentConfiguration()
		{
            try     // cleanup exceptions
            {
                StringBuilder sb = new StringBuilder();

                sb.Append("Volume to restore : ");
                if (this.VolumeToRestore == null)
                    sb.Append("(NULL)");
                else if (String.IsNullOrEmpty(this.VolumeToRestore.DriveLetter))
                    sb.Append("drive letter is null or empty");
                else
                    sb.Append(this.VolumeToRestore.DriveLetter);

                sb.Append("  Target volume : ");
                if (this.Target == null)
                    sb.Append("(NULL)");
                else if (this.Target.NTDevice == null)
                    sb.Append("NT device is (NULL)");
                else if (String.IsNullOrEmpty(this.Target.NTDevice.Name))
                    sb.Append("NT device name is null or empty");
                else
                    sb.Append(this.Target.NTDevice.Name);

                return sb.ToString();
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new UnexpectedExceptionCaughtException("Retrieving current configuration for task.", e);
            }
		}
		#endregion

		/// <summary>
		/// Find a drive letter to use that is not assigned to any other volume in the workspace.
		/// </summary>
		/// <returns>The next available drive letter.</returns>
		internal string NextDriveLetter()
		{
            try        // cleanup exceptions
            {
                string defaultDriveLetter = String.Empty;
                int driveletters = 0;
                char A = 'A';
                char ch;

                // Letters in use on the running system count as taken as well as those in the
                // model, so the letter picked cannot clash with either. Each letter sets one bit,
                // for example 'D' sets bit 3.
                System.IO.DriveInfo[] drives = System.IO.DriveInfo.GetDrives();
                foreach (System.IO.DriveInfo drive in drives)
                {
                    string driveLetter = drive.Name.ToUpper();
                    ch = driveLetter[0];
                    int dlnum = ch - A;
                    driveletters = driveletters | (1 << dlnum);
                }

                foreach (IVolume volume in this.Machine.GetVolumes())
                {
                    if (!String.IsNullOrEmpty(volume.DriveLetter))
                    {
                        string driveLetter = volume.DriveLetter.ToUpper();
                        ch = driveLetter[0];
                        int num = ch - A;
                        driveletters = driveletters | (1 << num);
                    }
                }
                // Starting at 2 skips A and B, so the first candidate is C; the result is empty
                // when C to Z are all taken.
                for (int i = 2; i < 26; ++i)
                {
                    if ((driveletters & (1 << i)) == 0)
                    {
                        char dl = (char)(A + i);
                        StringBuilder sb = new StringBuilder();
                        sb.Append(dl);
                        sb.Append(":\\");
                        defaultDriveLetter = sb.ToString();
                        break;
                    }
                }
                return defaultDriveLetter;
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new UnexpectedExceptionCaughtException("Finding the next available drive latter among a set of volumes.", e);
            }
		}  // end of NextDriveLetter

	}  // end of class TaskAssignImageVolumeDriveLetter
}
