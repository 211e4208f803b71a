using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MelneRa.TelriRo.Common;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;

namespace MelneRa.TelriRo.RecoveryApp.Tasks
{
	/// <summary>
	/// Removes a volume, its partitions and its boot entries; the check runs on a scratch copy of
	/// the machine and DoTask then applies the same removal to the real model.
	/// </summary>
	public class TaskRemoveVolume : TaskBase
	{
		// private fields

		private Func<IVolume> targetFunc;
		private IVolume targetVolume;
		private List<KeyValuePair<IDisk, IDiskSegment>> targetDiskSegments;

		// constructors

		public TaskRemoveVolume(IImageVolume volumeToRestore, IVolume target, IMachine machine) : base(volumeToRestore, machine)
		{
			// The target is wrapped in a function so that the internal constructor can supply one
			// that resolves only when the task is checked, after earlier steps have run.
			targetFunc = () => { return target; };
			targetVolume = null;
			targetDiskSegments = new List<KeyValuePair<IDisk, IDiskSegment>>();
		}

		// For TaskCreateAllVolumes
		internal TaskRemoveVolume(IImageVolume volumeToRestore, Func<IVolume> target, IMachine machine, IMachine scratchPad) : base(volumeToRestore, machine, scratchPad)
		{
			targetFunc = target;
			targetVolume = null;
			targetDiskSegments = new List<KeyValuePair<IDisk, IDiskSegment>>();
		}

		// accessible properties

		public IVolume Target
		{
			get
			{
				return targetFunc();
			}
		}

		public List<KeyValuePair<IDisk, IDiskSegment>> TargetDiskSegments
		{
			get
			{
				return targetDiskSegments;
			}
		}

		// methods

		internal override bool CheckAllowed()
		{
			try
			{
				// Caches the resolved target so that UndoTask can rebuild a volume with the same
				// path and size.
				targetVolume = Target;
				if (targetVolume == null)
				{
					// A null target means an earlier step did not produce the volume, so this step
					// is refused rather than failing.
					AddReasonNotAllowed(ReasonNotAllowed.PriorTaskStepFailure);
					return false;
				}
				if (ScratchPad == null)
				{
					// Sharing one scratch machine lets a chain of tasks see each other's simulated
					// changes; a task on its own clones the real machine.
					ScratchPad = Machine.Clone();
				}
				IVolume scratchTarget = DiskManagementUtility.FindMatchingVolumeIn(targetVolume, ScratchPad);
				if (scratchTarget == null)
				{
					throw new TelriRoException("Unable to find target volume in task workspace.");
				}
				ReasonNeedsConfirmation volumeReason;
				if (TasksUtility.RemoveOrOverwriteNeedsConfirmationFor(scratchTarget, out volumeReason))
				{
					AddReasonNeedsConfirmation(volumeReason);
				}
				bool allowed = true;
				ReasonNotAllowed allowedReason;
				// Force skips this check only; a confirmation reason is still recorded.
				if (!Force && !TasksUtility.RemoveOrOverwriteAllowedFor(scratchTarget, out allowedReason))
				{
					AddReasonNotAllowed(allowedReason);
					allowed = false;
				}

				// The following adds subtasks to remove the BCD applications if any exist.
				// If this volume represents a stand alone system partition, we:
				//	1. Remove the standalone system partition's BCD applications (Windows Boot Loader).
				//	2. Remove any application objects that refer to the standalone system partition's BCD applications.
				// If this volume is an OS volume with a corresponding stand alone system partition, we:
				//	1. Remove the stand alone system partition's BCD applications (Windows Boot Loader).
				//	2. Remove any application objects that refer to the standalone system partition's BCD applications.
				//	3. Remove OS partition's BCD applications (Windows Boot Manager).
				// If this volume is an OS volume with no corresponding stand alone system partition, we:
				//	1. Remove OS partition's BCD applications (Windows Boot Loader).
				// Note that due to order of addition of subtasks, the result is different than if iterating 
				// through the list of BCD applications in one foreach loop.

				// 1. Stand alone system partition's BCD applications (Windows Boot Loader).
				IBCDApplication[] apps = scratchTarget.GetBCDApplications();
				// The three loops run over the same array but split it by type, so subtasks are
				// queued as loaders, then managers, then everything else.
				foreach (IBCDApplication app in apps)
				{
					if (app.ApplicationType == BCDApplicationType.OSLoader)
					{
						TaskRemoveBCDApplication subtask = new TaskRemoveBCDApplication(VolumeToRestore, () => { return app; }, () => { return TasksUtility.BCDStoreForVolume(scratchTarget); }, () => { return scratchTarget; }, Machine, ScratchPad);
						subtask.Force = Force;
						AddSubtask(subtask);
					}
				}

				// 2. Any application objects that refer to the standalone system partition's BCD applications.
				foreach (IBCDApplication app in apps)
				{
					if (app.ApplicationType == BCDApplicationType.BootManager)
					{
						TaskRemoveBCDApplication subtask = new TaskRemoveBCDApplication(VolumeToRestore, () => { return app; }, () => { return TasksUtility.BCDStoreForVolume(scratchTarget); }, () => { return scratchTarget; }, Machine, ScratchPad);
						subtask.Force = Force;
						AddSubtask(subtask);
					}
				}

				// 3. All remaining BCD applications.
				foreach (IBCDApplication app in apps)
				{
					if (app.ApplicationType != BCDApplicationType.OSLoader && app.ApplicationType != BCDApplicationType.BootManager)
					{
						TaskRemoveBCDApplication subtask = new TaskRemoveBCDApplication(VolumeToRestore, () => { return app; }, () => { return TasksUtility.BCDStoreForVolume(scratchTarget); }, () => { return scratchTarget; }, Machine, ScratchPad);
						subtask.Force = Force;
						AddSubtask(subtask);
					}
				}

				// A failing subtask blocks this task even when Force is set.
				if (!TrySubtasks())
				{
					allowed = false;
				}

				if (allowed)
				{
					// Partitions are read before the volume is removed from the scratch model,
					// because afterwards the volume may no longer list them.
					IPartition[] removedPartitions = scratchTarget.GetPartitions();
					ScratchPad.RemoveVolume(scratchTarget);
					foreach (IPartition partition in removedPartitions)
					{
						IDiskSegment removedSegment = partition.DiskSegment;
						IDisk disk = removedSegment.Disk;
						disk.RemovePartition(partition);
					}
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
				throw new UnexpectedExceptionCaughtException("Checking if removing a volume is allowed.", ex);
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
				// Target refers to the scratch or caller's model, so it is matched again against
				// the real machine before anything is removed.
				IVolume localTarget = DiskManagementUtility.FindMatchingVolumeIn(Target, Machine);
				if (localTarget == null)
				{
					throw new TelriRoException("Unable to find target volume in the platform model.");
				}
				targetVolume = localTarget;
				IPartition[] partitions = targetVolume.GetPartitions();
				Machine.RemoveVolume(localTarget);
				for (int i = 0; i < partitions.Length; i++)
				{
					IDiskSegment diskSegment = partitions[i].DiskSegment;
					IDisk disk = diskSegment.Disk;
					// Segments are saved so that UndoTask can recreate them.
					targetDiskSegments.Add(new KeyValuePair<IDisk, IDiskSegment>(disk, diskSegment));
					disk.RemovePartition(partitions[i]);
				}
			}
			catch (TelriRoException)
			{
				// propogate
				throw;
			}
			catch (Exception ex)
			{
				// wrap and propogate
				throw new UnexpectedExceptionCaughtException("Removing a volume.", ex);
			}
		}

		internal override void UndoTask()
		{
			try
			{
				List<IPartition> newPartitions = new List<IPartition>();
				uint newPartitionNumber;
				foreach (KeyValuePair<IDisk, IDiskSegment> diskAndSegment in targetDiskSegments)
				{
					IDisk disk = diskAndSegment.Key;
					// Each recreated partition takes the next free number on its disk: for
					// existing numbers 1, 2 and 4 it gets 5, and on an empty disk it gets 1.
					newPartitionNumber = 0;
					foreach (IPartition partition in disk.GetPartitions())
					{
						if (partition.Number > newPartitionNumber)
						{
							newPartitionNumber = partition.Number;
						}
					}
					newPartitionNumber++;
					newPartitions.Add(disk.CreateNewPartitionForOffsetAndSize(diskAndSegment.Value.Offset, diskAndSegment.Value.Extent, newPartitionNumber));
				}
				// Clearing makes a second undo do nothing to the disks, but the volume creation
				// below then fails on the empty list.
				targetDiskSegments.Clear();
				// The first recreated partition becomes the primary of the volume; the rest are
				// added in removal order.
				IVolume newVolume = Machine.CreateNewVolume(targetVolume.Win32Path, newPartitions[0], targetVolume.NTDevice);
				((Volume)newVolume).Size = targetVolume.Size;
				for (int i = 1; i < newPartitions.Count; i++)
				{
					newVolume.AddPartition(newPartitions[i]);
				}
				targetVolume = newVolume;
			}
			catch (TelriRoException)
			{
				// propogate
				throw;
			}
			catch (Exception ex)
			{
				// wrap and propogate
				throw new UnexpectedExceptionCaughtException("Undoing the removal of a volume.", ex);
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
				sb.Append("  Volume to remove : ");
				if (Target == null)
				{
					sb.Append("(NULL)");
				}
				else if (Target.NTDevice == null)
				{
					sb.Append("NT device is (NULL)");
				}
				else if (String.IsNullOrEmpty(Target.NTDevice.Name))
				{
					sb.Append("NT device name is null or empty");
				}
				else
				{
					sb.Append(Target.NTDevice.Name);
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
