/*
 * Models deleting one partition. CheckAllowed applies the rules on a cloned scratch machine and
 * takes the scratch copy off its disk only when allowed. DoTask removes the matching partition
 * from the real Machine model, and UndoTask recreates a partition with the same offset, size and
 * number. DoTask records the disk, offset and extent before removing anything, and UndoTask relies
 * on those fields, so it must follow DoTask. Target is read through a delegate, so a partition
 * produced by an earlier task can be supplied late.
 */
using System;
using System.Linq;
using System.Text;
using MelneRa.TelriRo.Common;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;

namespace MelneRa.TelriRo.RecoveryApp.Tasks
{
	public class TaskRemovePartition : TaskBase
	{
		// private fields

		private Func<IPartition> targetFunc;
		private IPartition targetPartition;
		/// <summary>
		/// Set only by DoTask, along with the offset and extent, and read by UndoTask.
		/// </summary>
		private IDisk targetDisk;
		/// <summary>
		/// Offset and extent are copied as values before removal, so they survive the partition
		/// leaving its disk.
		/// </summary>
		private ulong targetOffset;
		private ulong targetExtent;

		// constructors

		public TaskRemovePartition(IImageVolume volumeToRestore, IPartition target, IMachine machine) : base(volumeToRestore, machine)
		{
			// Wraps the fixed partition so both constructors share the lookup through Target.
			targetFunc = () => { return target; };
			targetPartition = null;
		}

		// For TaskCreateSomeVolumes
		internal TaskRemovePartition(IImageVolume volumeToRestore, Func<IPartition> target, IMachine machine, IMachine scratchPad) : base(volumeToRestore, machine, scratchPad)
		{
			// Evaluated on each Target read, so a prior task's result can be used once it exists.
			targetFunc = target;
			targetPartition = null;
		}

		// accessible properties

		public IPartition Target
		{
			get
			{
				return targetFunc();
			}
		}

		// The disk the partition was removed from: Do takes Target off its disk segment.
		public IDisk TargetDisk
		{
			get
			{
				return targetDisk;
			}
		}

		// methods

		internal override bool CheckAllowed()
		{
			try
			{
				targetPartition = Target;
				if (Target == null)
				{
					// A missing target is reported as a prior step failure rather than thrown.
					AddReasonNotAllowed(ReasonNotAllowed.PriorTaskStepFailure);
					return false;
				}
				if (ScratchPad == null)
				{
					// Removal is simulated on this clone so Machine is unchanged until DoTask.
					ScratchPad = Machine.Clone();
				}
				IPartition scratchTarget = DiskManagementUtility.FindMatchingPartitionIn(Target, ScratchPad);
				if (scratchTarget == null)
				{
					throw new TelriRoException("Unable to find target partition in task workspace.");
				}
				// The disk is matched inside ScratchPad so the removal acts on the workspace's own
				// disk object.
				IDisk scratchTargetDisk = DiskManagementUtility.FindEquivalentDiskIn(scratchTarget.DiskSegment.Disk, ScratchPad);
				if (scratchTargetDisk == null)
				{
					throw new TelriRoException("Unable to find disk for the target partition in task workspace.");
				}
				ReasonNeedsConfirmation volumeReason = ReasonNeedsConfirmation.None;
				// Confirmation reasons are recorded even if the removal later turns out not to be
				// allowed.
				if (TasksUtility.RemoveOrOverwriteNeedsConfirmationFor(scratchTarget, out volumeReason))
				{
					AddReasonNeedsConfirmation(volumeReason);
				}
				bool allowed = true;
				ReasonNotAllowed allowedReason = ReasonNotAllowed.None;
				// Force skips only this policy check; the non-empty check below applies
				// regardless.
				if (!Force && !TasksUtility.RemoveOrOverwriteAllowedFor(scratchTarget, out allowedReason))
				{
					AddReasonNotAllowed(allowedReason);
					allowed = false;
				}
				// A partition that still carries a volume is refused, and this reason can be added
				// alongside the policy reason.
				if (scratchTarget.Volume != null)
				{
					AddReasonNotAllowed(ReasonNotAllowed.TargetNotEmpty);
					allowed = false;
				}
				if (allowed)
				{
					// Only an allowed removal changes the scratch disk, so any task sharing
					// ScratchPad then sees the freed space.
					scratchTargetDisk.RemovePartition(scratchTarget);
				}
				return allowed;
			}
			catch (TelriRoException)
			{
				// propogate
				throw;
			}
			catch (Exception ex)
			{
				// wrap and propogate
				throw new UnexpectedExceptionCaughtException("Checking if removing a partition is allowed.", ex);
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
				// Target may come from another model, so it is matched again inside Machine.
				IPartition localTarget = DiskManagementUtility.FindMatchingPartitionIn(Target, Machine);
				if (localTarget == null)
				{
					throw new TelriRoException("Unable to find target partition in the platform model.");
				}
				IDisk localTargetDisk = DiskManagementUtility.FindEquivalentDiskIn(localTarget.DiskSegment.Disk, Machine);
				if (localTargetDisk == null)
				{
					throw new TelriRoException("Unable to find target disk in the platform model.");
				}
				// Captured before RemovePartition; for example offset 1048576 and extent 524288000
				// are kept so UndoTask can rebuild that exact span.
				targetDisk = localTargetDisk;
				targetOffset = localTarget.DiskSegment.Offset;
				targetExtent = localTarget.DiskSegment.Extent;
				localTargetDisk.RemovePartition(localTarget);
			}
			catch (TelriRoException)
			{
				// propogate
				throw;
			}
			catch (Exception ex)
			{
				// wrap and propogate
				throw new UnexpectedExceptionCaughtException("Removing a partition.", ex);
			}
		}

		internal override void UndoTask()
		{
			// Target is read again for the partition number, so the delegate must still return the
			// original partition at undo time.
			try
			{
				// The partition is recreated at the offset and size Do recorded, with its number.
				targetDisk.CreateNewPartitionForOffsetAndSize(targetOffset, targetExtent, Target.Number);
			}
			catch (TelriRoException)
			{
				// propogate
				throw;
			}
			catch (Exception ex)
			{
				// wrap and propogate
				throw new UnexpectedExceptionCaughtException("Undoing the removal of a partition.", ex);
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
				sb.Append("  Partition to remove -");
				// Target is evaluated anew for each check, so the delegate runs several times
				// here.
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
					// Disk number and offset are what identify the partition in this text.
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
