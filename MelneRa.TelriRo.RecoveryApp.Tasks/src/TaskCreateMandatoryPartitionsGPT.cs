using System;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;

namespace MelneRa.TelriRo.RecoveryApp.Tasks
{
	/// <summary>
	/// Prepares an empty basic GPT disk for boot: an ESP when the machine has none, always an MSR,
	/// and a BCD store on the ESP.
	/// </summary>
	public class TaskCreateMandatoryPartitionsGPT : TaskBase
	{
		private IDisk target;
		private Func<IDisk> targetFunc;
		private IPartitionGPT espPartition;

		public TaskCreateMandatoryPartitionsGPT(
			IImageVolume volumeToRestore, 
			IDisk target,
			IMachine machine
			)
			: base(volumeToRestore, machine)
		{
			this.target = target;
			// The lambda reads the field on each call, so Target follows any later change to
			// target.
			this.targetFunc = () => this.target;
		}

		internal TaskCreateMandatoryPartitionsGPT(
			IImageVolume volumeToRestore, 
			Func<IDisk> targetFunc,
			IMachine machine,
			IMachine scratchPad
			)
			:base(volumeToRestore, machine, scratchPad)
		{
			this.targetFunc = targetFunc;
			this.target = null;
		}

		public IDisk Target { get { return targetFunc(); } }
		public IPartitionGPT ESPPartition { get { return espPartition; } }

		internal override bool CheckAllowed()
		{
			try
			{
				if (Target == null)
				{
					AddReasonNotAllowed(ReasonNotAllowed.PriorTaskStepFailure);
					return false; 
				}

				if (ScratchPad == null)
					ScratchPad = Machine.Clone();

				// The disk is looked up in the scratch pad, so the checks and the
				// subtasks below act on the scratch machine's disk object.
				IDisk scratchTarget = DiskManagementUtility.FindEquivalentDiskIn(Target, ScratchPad);
				if (scratchTarget == null)
				{
					throw new TelriRoException("Unable to find target disk in task workspace.");
				}

				// Only a disk with no partitions is accepted, so new partitions never collide with
				// existing ones.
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

				Func<IDisk> targetFuncLocal = () => { return scratchTarget; };

				// The whole scratch machine is searched, so an ESP on any disk is reused and no
				// second one is created.
				IPartition efiPartition = FindEFIIn(ScratchPad);
				if (efiPartition == null)
				{
					//set size of ESP to 300MiB
					ulong espPartitionSize = 300 * 1048576; //300MiB
					// * create ESP partition
					var createESPPartition = new TaskCreateNewPartitionOnDiskGPT(
												VolumeToRestore, 
												targetFuncLocal,
												espPartitionSize,
												espPartitionSize,
												Guid.NewGuid(),
												PartitionGPTConstants.GPTPartitionTypeSystem,
												PartitionGPTConstants.GPTPartitionAttributeHidden,
												"EFI",
												Machine,
												ScratchPad
												);
					
					// The new partition is read lazily because it does not exist until the
					// partition subtask has run.
					Func<IPartition> createESPPartitionFunc = () => { return createESPPartition.NewPartition; };
					var createESPVolume = new TaskCreateNewVolumeOnPartition(
												VolumeToRestore,
												createESPPartitionFunc,
												Machine,
												ScratchPad
												);
					
					Func<IVolume> createESPVolumeFunc = () => { return createESPVolume.NewVolume; };
					var formatESPVolume = new TaskFormatVolume(
												VolumeToRestore,
												createESPVolumeFunc,
												"FAT32",
												"ESP",
												Machine,
												ScratchPad
												);

					//since this is a new volume, we force a format on it
					formatESPVolume.Force = true;

					//add sub tasks to this task
					AddSubtask(createESPPartition);
					AddSubtask(createESPVolume);
					AddSubtask(formatESPVolume);	
				}

				//set size of MSR to 32MiB
				ulong msrPartitionSize = 33554432; //32MB
				// 17179869184 bytes is 16GiB; larger disks get a 128MiB MSR (134217728 bytes),
				// others 32MiB (33554432 bytes).
				if (scratchTarget.Size > 17179869184)
					msrPartitionSize = 134217728; //128MiB for drives larger than 16GiB
				// * create MSR partition
				var createMSRPartition = new TaskCreateNewPartitionOnDiskGPT(
											VolumeToRestore,
											targetFuncLocal,
											msrPartitionSize,
											msrPartitionSize,
											Guid.NewGuid(),
											PartitionGPTConstants.GPTPartitionTypeMSR,
											0,
											"MSR",
											Machine,
											ScratchPad
											);

				Func<IPartition> createMSRPartitionFunc = () => { return createMSRPartition.NewPartition; };
				var createMSRVolume = new TaskCreateNewVolumeOnPartition(
											VolumeToRestore,
											createMSRPartitionFunc,
											Machine,
											ScratchPad
											);

				Func<IVolume> createMSRVolumeFunc = () => { return createMSRVolume.NewVolume; };
				var formatMSRVolume = new TaskFormatVolume(
											VolumeToRestore,
											createMSRVolumeFunc,
											"NTFS",
											"MSR",
											Machine,
											ScratchPad
											);

				//since this is a new volume, we force a format on it
				formatMSRVolume.Force = true;

				//add sub tasks to this task
				AddSubtask(createMSRPartition);
				AddSubtask(createMSRVolume);
				AddSubtask(formatMSRVolume);	

				// * try sub tasks
				bool result = TrySubtasks();

				//Finally capture the system partition & BCD store that needs to be used for boot manager
				if (result)
				{
					//Find the partition we want for this volume being restored
					IPartition foundEFIPartition = FindEFIIn(ScratchPad);

					if (foundEFIPartition == null)
					{
						//reset result to false since manadatory partition was not found
						AddReasonNotAllowed(ReasonNotAllowed.PriorTaskStepFailure);
						return false;
					}

					PartitionGPT partitionGPT = foundEFIPartition as PartitionGPT;

					espPartition = partitionGPT;

					Machine machine = ScratchPad as Machine;
					
					//Set BCDStore as 'systemStore'
					machine.BCDStore = TasksUtility.CreateAndInitializeBCDStore(ScratchPad, "", partitionGPT);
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

		internal override bool CheckNeedsConfirmation()
		{
			foreach (var child in GetChildren())
			{
				if (child.CurrentState == TaskState.NeedsConfirmation)
					return true;
			}

			return NeedsConfirmation;
		}

		/// <summary>
		/// Repeats the store creation on the real machine, using the partition that matches the ESP
		/// found during the check.
		/// </summary>
		internal override void DoTask()
		{
			try
			{
				IPartition machineMBR = espPartition as IPartition;
				IPartition mbrOfCurrentMachine = DiskManagementUtility.FindMatchingPartitionIn(machineMBR, Machine);

				if (mbrOfCurrentMachine == null)
					throw new TelriRoException("Unable to find target partition in the platform model.");

				PartitionGPT partitionGPT = mbrOfCurrentMachine as PartitionGPT;

                Machine machine = (Machine)Machine;

                //Set BCDStore as 'systemStore'
                machine.BCDStore = TasksUtility.CreateAndInitializeBCDStore(machine, "", partitionGPT);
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
			// no-op:Undo will be taken care by undo of sub tasks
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

		//First Linear scan of the disks for a EFI partition type to be valid
		private IPartition FindEFIIn(IMachine machine)
		{
			try
			{
				Machine scratchMachine = machine as Machine;
				
				IPartition foundPartition = null;

				foreach (var d1 in scratchMachine.GetAllDisks())
				{
					Disk disk = (Disk)d1;

					// * try find EFI in Disk
					var espPar = FindEFIIn(disk);

					//if found stop looking 
					if (espPar != null)
					{
						foundPartition = espPar;
						break;
					}
				}

				return foundPartition;
			}
			catch (TelriRoException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new UnexpectedExceptionCaughtException("Searching for EFI partition on a machine.", ex);
			}
		}

		//Second find the esp or EFI partition type for a particular disk
		private IPartition FindEFIIn(IDisk disk)
		{
			try
			{
				IPartition foundPartition = null;

				foreach (var partn in disk.GetPartitions())
				{
					IPartitionGPT gptPartition = partn as IPartitionGPT;

					if (gptPartition != null && 
						gptPartition.GPTPartitionType == PartitionGPTConstants.GPTPartitionTypeSystem)
					{
						foundPartition = partn;
						break;
					}
				}

				return foundPartition;
			}
			catch (TelriRoException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new UnexpectedExceptionCaughtException("Searching for EFI partition in GPT disk.", ex);
			}
		}

	}
}
