/*
 * Plans the mandatory partition for an MBR disk by chaining three subtasks: create a 100 MiB
 * bootable partition with type byte 7, create a volume on it, then force an NTFS format labelled
 * "System". CheckAllowed plans everything against a scratch copy of the machine, stores the new
 * partition in systemPartition and gives the scratch machine a BCD store on it. DoTask relies on
 * that stored partition, so CheckAllowed must succeed first; DoTask then finds the matching
 * partition on the real machine and builds its BCD store there.
 */
using System;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;

namespace MelneRa.TelriRo.RecoveryApp.Tasks
{
	public class TaskCreateMandatoryPartitionsMBR : TaskBase
	{
		private IDisk target;
		private IPartitionMBR systemPartition;
		private Func<IDisk> targetFunc;

		public TaskCreateMandatoryPartitionsMBR(
			IImageVolume volumeToRestore, 
			IDisk target,
			IMachine machine
			)
			: base(volumeToRestore, machine)
		{
			this.target = target;
			// The lambda reads the field on each call, so Target always reflects the stored disk.
			this.targetFunc = () => this.target;
			this.systemPartition = null;
		}

		/// <summary>
		/// Lets a parent task pass a function and share its scratch pad; the disk may come from an
		/// earlier task and stay null until that task has been planned.
		/// </summary>
		internal TaskCreateMandatoryPartitionsMBR(
			IImageVolume volumeToRestore, 
			Func<IDisk> targetFunc,
			IMachine machine,
			IMachine scratchPad
			)
		: base(volumeToRestore, machine, scratchPad)
		{
			this.targetFunc = targetFunc;
			this.target = null;
			this.systemPartition = null;
		}

		public IDisk Target { get{ return targetFunc(); } }
		public IPartitionMBR SystemPartition { get { return systemPartition; } }

		internal override bool CheckAllowed()
		{
			try
			{
				// A null disk means the step that should have supplied it did not produce one.
				if (Target == null)
				{
					AddReasonNotAllowed(ReasonNotAllowed.PriorTaskStepFailure);
					return false; 
				}

				// The scratch pad is cloned lazily, so all checks and subtask planning change the
				// copy, not the real machine.
				if (ScratchPad == null)
					ScratchPad = Machine.Clone();

				// The checks below use the scratch copy of the disk, so they see changes already
				// planned in this scratch pad.
				IDisk scratchTarget = DiskManagementUtility.FindEquivalentDiskIn(Target, ScratchPad);

				if (scratchTarget.GetPartitions().Length > 0)
				{
					AddReasonNotAllowed(ReasonNotAllowed.TargetNotEmpty);
					return false;
				}

				if (scratchTarget.StorageStyle == StorageStyle.Dynamic)
				{
					AddReasonNotAllowed(ReasonNotAllowed.RestoreOnlySupportedOnExistingVolumeForDynamicDisk);
					return false;
				}

				// 100 × 1,048,576 = 104,857,600 bytes; it is passed as both size arguments, so the
				// partition gets exactly this size.
				ulong sysPartitionSize = 104857600; //100MiB

				var createSystemPartition = new TaskCreateNewPartitionOnDiskMBR(
												VolumeToRestore, 
												targetFunc, 
												sysPartitionSize,
												sysPartitionSize,
												(byte)7,
												Machine,
												ScratchPad
												);
				createSystemPartition.Bootable = true;
				AddSubtask(createSystemPartition);

				
				// The lambdas defer reading NewPartition and NewVolume until the earlier subtask
				// has run, which is why the subtasks are added in the order partition, volume,
				// format.
				Func<IPartition> createSystemPartitionFunc = () => { return createSystemPartition.NewPartition; };

				var createSystemVolume = new TaskCreateNewVolumeOnPartition(
											VolumeToRestore, 
											createSystemPartitionFunc, 
											Machine,
											ScratchPad
											);

				AddSubtask(createSystemVolume);
				
				Func<IVolume> createSystemVolumeFunc = () => { return createSystemVolume.NewVolume; };

				var systemVolumeFormat = new TaskFormatVolume(
											VolumeToRestore, 
											createSystemVolumeFunc, 
											"NTFS", 
											"System", 
											Machine,
											ScratchPad
											);

				//since this is a new volume, we force a format on it
				systemVolumeFormat.Force = true;

				AddSubtask(systemVolumeFormat);

				// The outcome of the three subtasks becomes the result of this check.
				bool result = TrySubtasks();

				//Finally capture the system partition & BCD store that needs to be used for boot manager
				if (result)
				{
					// A null partition despite a true result is still treated as failure.
					IPartition dummyPartition = createSystemPartition.NewPartition;

					if (dummyPartition == null)
					{
						//reset result to false since manadatory partition was not found
						AddReasonNotAllowed(ReasonNotAllowed.PriorTaskStepFailure);
						return false;
					}

					PartitionMBR partitionMBR = dummyPartition as PartitionMBR;

					systemPartition = partitionMBR;
					
					Machine machine = ScratchPad as Machine;
					
					// The scratch machine gets the same BCD store that DoTask later creates on the
					// real machine.
					machine.BCDStore = TasksUtility.CreateAndInitializeBCDStore(ScratchPad, "", partitionMBR);
				}

				return result;
			}
			catch (TelriRoException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new UnexpectedExceptionCaughtException("Checking if initializing the BCD boot manager is allowed.", ex);
			}
		}
		
		/// <summary>
		/// Confirmation is needed if any child task is waiting for it, otherwise only if this
		/// task's own flag is set.
		/// </summary>
		internal override bool CheckNeedsConfirmation()
		{
			foreach (var child in GetChildren())
			{
				if (child.CurrentState == TaskState.NeedsConfirmation)
					return true;
			}

			return NeedsConfirmation;
		}

		internal override void DoTask()
		{ 
			try
			{
				IPartition machineMBR = systemPartition as IPartition;
				// The partition recorded in the scratch pad is mapped to its counterpart on the
				// real machine; a missing match throws.
				IPartition mbrOfCurrentMachine = DiskManagementUtility.FindMatchingPartitionIn(machineMBR, Machine);

				if (mbrOfCurrentMachine == null)
					throw new TelriRoException("Unable to find target partition in the platform model.");

				PartitionMBR partitionMBR = mbrOfCurrentMachine as PartitionMBR;

				Machine machine = (Machine)Machine;

				machine.BCDStore = TasksUtility.CreateAndInitializeBCDStore(machine, "", partitionMBR);
			}
			catch (TelriRoException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new UnexpectedExceptionCaughtException("Failed to create and initialize a new BCD store.", ex);
			}
		}

		internal override void UndoTask()
		{
			// no-op: nothing to be done here
		}

		internal override void CancelTask()
		{
			// we will not need to cancel any tasks
		}

		internal override void ConfirmTask()
		{
			// no-op: nothing to be done here
		}

		internal override string CurrentConfiguration()
		{
			return string.Empty;
		}
	}
}
