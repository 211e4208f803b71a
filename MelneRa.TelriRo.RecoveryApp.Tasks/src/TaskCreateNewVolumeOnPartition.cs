/*
 * Models creating a new volume on a partition, first as a dry run on a scratch copy of the machine
 * and then on the real Machine model. CheckAllowed reads the target through the delegate and
 * clones Machine into ScratchPad if there is none yet. It then finds the matching partition there
 * and makes a volume under freshly generated temporary NT device and Win32 names. DoTask reuses
 * those stored names on Machine, so CheckAllowed has to run first. UndoTask removes the volume
 * DoTask made, and the name counter is static, so all instances share it.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using MelneRa.TelriRo.Common;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;
using MelneRa.TelriRo.RecoveryApp.Tasks;

namespace MelneRa.TelriRo.RecoveryApp.Tasks
{
	public class TaskCreateNewVolumeOnPartition : TaskBase
	{
		// private static fields

		private static uint ntDeviceNameNumber = 0;
		/// <summary>
		/// CheckAllowed appends the shared static counter to this prefix, so the first call in the
		/// process yields the prefix followed by 0, the next by 1, and so on.
		/// </summary>
		private static string ntDeviceNameTempPrefix = @"\TEMPDEVICE\HarddiskVolume";
		/// <summary>
		/// The path becomes this prefix, a braced GUID and the trailing backslash; the fresh GUID
		/// keeps each temporary path distinct.
		/// </summary>
		private static string win32PathTempPrefix = @"\\?\TEMPNAME";
		private static string win32PathSuffix = @"\"; // temporary win32 path for volume returned from diskpart create volume

		// private fields

        private Func<IPartition> targetFunc;
        private IPartition targetPartition;
		/// <summary>
		/// Both temporary names are set once in CheckAllowed and read again in DoTask, so the real
		/// volume gets the same names as the scratch one.
		/// </summary>
		private string tempNTDeviceName;
		private string tempWin32Path;
		/// <summary>
		/// Holds the scratch volume after CheckAllowed, the Machine volume after DoTask, and null
		/// after UndoTask.
		/// </summary>
		private IVolume newVolume;

		// constructors

        public TaskCreateNewVolumeOnPartition(IImageVolume volumeToRestore, IPartition target, IMachine machine) : base(volumeToRestore, machine)
		{
            // Wrapping the fixed partition in a delegate lets both constructors share the same
            // lookup through Target.
            targetFunc = () => { return target; };
            targetPartition = null;
			tempWin32Path = String.Empty;
			tempNTDeviceName = String.Empty;
			newVolume = null;
		}

		// For TaskCreateSomeVolumes
		internal TaskCreateNewVolumeOnPartition(IImageVolume volumeToRestore, Func<IPartition> target, IMachine machine, IMachine scratchPad) : base(volumeToRestore, machine, scratchPad)
		{
            // The delegate runs on every Target read, so a partition produced by an earlier task
            // can be supplied after construction.
            targetFunc = target;
            targetPartition = null;
			tempWin32Path = String.Empty;
			tempNTDeviceName = String.Empty;
			newVolume = null;
		}


		// accessible properties

        public IPartition Target
        {
            get
            {
                // May return null when the step that should supply the partition produced nothing.
                return targetFunc();
            }
        }

        public IVolume NewVolume
        {
            get
            {
                return newVolume;
            }
        }

        // methods
		internal override bool CheckAllowed()
		{
			try
			{
                targetPartition = Target;
                // A missing target is reported as a prior step failure rather than thrown.
                if(Target == null)
                {
                    AddReasonNotAllowed(ReasonNotAllowed.PriorTaskStepFailure);
                    return false;
                }
				if (ScratchPad == null)
				{
					// Changes are simulated on this clone so Machine is left untouched until
					// DoTask.
					ScratchPad = Machine.Clone();
				}
                IPartition scratchTarget = DiskManagementUtility.FindMatchingPartitionIn(Target, ScratchPad);
				if (scratchTarget == null)
				{
                    throw new TelriRoException("Unable to find target partition in task workspace.");
				}
				// The counter is read and then incremented, so each call gets a new number, even
				// repeated calls on the same task.
				tempNTDeviceName = ntDeviceNameTempPrefix + ntDeviceNameNumber.ToString();
				ntDeviceNameNumber++;
                tempWin32Path = win32PathTempPrefix + Guid.NewGuid().ToString("B") + win32PathSuffix;
                // The volume is created on the scratch copy of the partition, never on Machine, at
                // this step.
                newVolume = ScratchPad.CreateNewVolume(tempWin32Path, scratchTarget, new NTDevice(tempNTDeviceName));
                // Size must be set for simulated restores and for disk/volume capacity computations
                // Setting Size automatically updates SizeInternal and also checks 
                // for 0 extent (which might occur if creating a dynamic disk etc.
                ((Volume)newVolume).Size = scratchTarget.DiskSegment.Extent;
                return true;
            }
			catch (TelriRoException)
			{
				// propogate
				throw;
			}
			catch (Exception ex)
			{
				// wrap and propogate
				throw new UnexpectedExceptionCaughtException("Checking if creating a new volume is allowed.", ex);
			}
		}

		internal override bool CheckNeedsConfirmation()
		{
			// determined by reasons; this handles any subtasks
			foreach (ITask task in GetChildren())
			{
				if (task.CurrentState == TaskState.NeedsConfirmation)
				{
					return true;
				}
			}
			return NeedsConfirmation;
        }

		internal override void DoTask()
		{
			try
			{
				// Target belongs to whichever model supplied it, so it is matched again inside
				// Machine before use.
				IPartition localTarget = DiskManagementUtility.FindMatchingPartitionIn(Target, Machine);
				if (localTarget == null)
				{
                    throw new TelriRoException("Unable to find target partition in the platform model.");
				}
				// If CheckAllowed never ran, the temporary names still hold their constructor
				// values.
				newVolume = Machine.CreateNewVolume(tempWin32Path, localTarget, new NTDevice(tempNTDeviceName) );
                // Setting Size automatically updates SizeInternal and also checks 
                // for 0 extent (which might occur if creating a dynamic disk etc.
                ((Volume)newVolume).Size = localTarget.DiskSegment.Extent;
            }
			catch (TelriRoException)
			{
				// propogate
				throw;
			}
			catch (Exception ex)
			{
				// wrap and propogate
				throw new UnexpectedExceptionCaughtException("Creating a new volume.", ex);
			}
        }

		internal override void UndoTask()
		{
			try
			{
				// Only the volume is removed; the partition it sat on stays in the model.
				Machine.RemoveVolume(newVolume);
				newVolume = null;
			}
			catch (TelriRoException)
			{
				// propogate
				throw;
			}
			catch (Exception ex)
			{
				// wrap and propogate
				throw new UnexpectedExceptionCaughtException("Undoing the creation of a new volume.", ex);
			}
		}

		internal override void CancelTask()
		{
			// nothing to do
		}

		internal override void ConfirmTask()
		{
			// nothing to do
        }

		internal override string CurrentConfiguration()
		{
			try
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("Volume to restore : ");
				if (VolumeToRestore == null)
				{
					sb.Append("(NULL)");
				}
				else if (String.IsNullOrEmpty(VolumeToRestore.DriveLetter))
				{
					sb.Append("drive letter is null or empty");
				}
				else
				{
					sb.Append(VolumeToRestore.DriveLetter);
				}
				sb.Append("  Target partition -");
				// Target is evaluated anew for each check, so the delegate runs several times
				// while building this text.
				if (Target == null)
				{
					sb.Append("(NULL)");
				}
				else if (Target.DiskSegment == null)
				{
					sb.Append("disk segment is (NULL)");
				}
				else if (Target.DiskSegment.Disk == null)
				{
					sb.Append("disk segment disk is (NULL)");
				}
				else
				{
					// Disk number and offset identify the partition, since a new one has no volume
					// name yet.
					sb.Append(" Disk number : " + Target.DiskSegment.Disk.Number.ToString());
					sb.Append(" Offset : " + Target.DiskSegment.Offset.ToString());
				}
				return sb.ToString();
			}
			catch (TelriRoException)
			{
				// propogate
				throw;
			}
			catch (Exception ex)
			{
				// wrap and propogate
				throw new UnexpectedExceptionCaughtException("Retrieving current configuration for task.", ex);
			}
		}
	}
}
