/*
 * Plans restoring one image volume onto an empty disk by queuing subtasks and dry-running them on
 * a cloned machine model. CheckAllowed finds the disk's copy in the scratch pad. It records a
 * reason and refuses disks that already hold partitions, are uninitialized or fail the boot check.
 * It then queues partition-table setup, a new partition, a new volume and the image apply. Later
 * subtasks reach earlier results through delegates. The Do, Undo, Cancel and Confirm overrides are
 * empty.
 */
namespace MelneRa.TelriRo.RecoveryApp.Tasks
{
    using System;

    using MelneRa.TelriRo.Common.Exceptions;
    using MelneRa.TelriRo.RecoveryApp.PlatformModel;

    public class TaskApplyImageVolumeToDisk : TaskBase
    {
        /// <summary>
        /// Resolves the target on every read: the public constructor wraps a fixed disk, while the
        /// internal one takes a parent's delegate whose result may not exist yet.
        /// </summary>
        private readonly Func<IDisk> targetFunc; 

        /// <summary>
        /// Snapshot of Target taken when CheckAllowed starts; on the internal-constructor path it
        /// is null until then.
        /// </summary>
        private IDisk targetDisk;

        public TaskApplyImageVolumeToDisk(IImageVolume volumeToRestore, IDisk target, IMachine machine)
            : base(volumeToRestore, machine)
        {
            this.targetDisk = target;
            this.targetFunc = delegate { return target; }; 
        }

        /// <summary>
        /// Subtask constructor: the parent hands over its scratch pad and a deferred target, so the
        /// whole tree of tasks works on one cloned model.
        /// </summary>
        internal TaskApplyImageVolumeToDisk(IImageVolume volumeToRestore, Func<IDisk> target, IMachine machine, IMachine scratchPad)
            : base(volumeToRestore, machine, scratchPad)
        {
            this.targetFunc = target;
            this.targetDisk = null; 
        }

        public IDisk Target
        {
            get
            {
                return this.targetFunc();
            }
        }
         
        /// <summary>
        /// Dry-runs the whole plan on the scratch pad. Disallowed cases add a reason, and errors
        /// are wrapped in TelriRoException.
        /// </summary>
        internal override bool CheckAllowed()
        {
            try
            {
                this.targetDisk = this.Target;

                if (this.Target == null)
                {
                    this.AddReasonNotAllowed(ReasonNotAllowed.PriorTaskStepFailure);
                    return false;
                }

                if (this.ScratchPad == null)
                {
                    // With no scratch pad handed down, a clone of Machine becomes the workspace;
                    // each subtask built below is given this same ScratchPad, so their dry runs
                    // build on one another's changes.
                    this.ScratchPad = this.Machine.Clone(); 
                }

                // Maps the real-model disk to its copy in the scratch pad; the checks and subtasks
                // below act on that copy.
                IDisk scratchTarget = DiskManagementUtility.FindMatchingDiskIn(this.Target, this.ScratchPad);
                if (scratchTarget == null)
                {
                    // Caught by the catch at the end of the method and rewrapped, so callers see
                    // this as the inner exception.
                    throw new TelriRoException("Could not find target disk in task workspace."); 
                }

                IPartition[] existingPartitions = scratchTarget.GetPartitions();
                if (existingPartitions.Length > 0)
                {
                    this.AddReasonNotAllowed(ReasonNotAllowed.TargetNotEmpty);
                    return false;
                }

                PartitionStyle partitionStyle = scratchTarget.PartitionStyle;

                Func<IDisk> targetDiskFunc = delegate { return scratchTarget; };
                ReasonNotAllowed reasonNotAllowed;
                // Only a Boot image volume goes through BootAllowedFor; other volume types skip
                // straight to the partition-style check.
                if ((this.VolumeToRestore.ImageVolumeType == ImageVolumeType.Boot) &&
                    !TasksUtility.BootAllowedFor(this.ScratchPad, scratchTarget, out reasonNotAllowed))
                {
                    this.AddReasonNotAllowed(reasonNotAllowed);
                    return false;
                }

                Func<IPartition> partitionFunc = null;

                // Any style other than MBR or GPT is refused here, so once past this chain
                // partitionFunc has been set by one of the two branches below.
                if ((partitionStyle != PartitionStyle.MBR) &&
                    (partitionStyle != PartitionStyle.GPT))
                {
                    this.AddReasonNotAllowed(ReasonNotAllowed.RestoreNotSupportedToUninitializedDisk);
                    return false; 
                }
                else if (partitionStyle == PartitionStyle.GPT)
                {
                    // GPT path: mandatory partitions first, then a basic-data partition sized from
                    // the image's Used and Size, with a fresh GUID and the image's label.
                    TaskCreateMandatoryPartitionsGPT createMandatoryPartitions =
                        new TaskCreateMandatoryPartitionsGPT(
                            this.VolumeToRestore, 
                            targetDiskFunc, 
                            this.Machine, 
                            this.ScratchPad);

                    TaskCreateNewPartitionOnDiskGPT createNewPartition = 
                        new TaskCreateNewPartitionOnDiskGPT(
                            this.VolumeToRestore,
                            targetDiskFunc,
                            this.VolumeToRestore.Used,
                            this.VolumeToRestore.Size,
                            Guid.NewGuid(),
                            PartitionGPTConstants.GPTPartitionTypeBasicData,
                            0,
                            this.VolumeToRestore.Label,
                            this.Machine,
                            this.ScratchPad);

                    this.AddSubtask(createMandatoryPartitions);
                    this.AddSubtask(createNewPartition);
                    // A delegate, so NewPartition is fetched when the volume subtask asks for it
                    // rather than now, before the partition subtask has run.
                    partitionFunc = delegate { return createNewPartition.NewPartition; };
                }
                else if (partitionStyle == PartitionStyle.MBR)
                {
                    TaskCreateMandatoryPartitionsMBR createMandatoryPartitions =
                        new TaskCreateMandatoryPartitionsMBR(
                            this.VolumeToRestore, 
                            targetDiskFunc,
                            this.Machine,
                            this.ScratchPad);

                    // Mirrors the GPT path but passes 0x07 as the partition type byte and takes no
                    // label.
                    TaskCreateNewPartitionOnDiskMBR createNewPartition = 
                        new TaskCreateNewPartitionOnDiskMBR(
                            this.VolumeToRestore, 
                            targetDiskFunc, 
                            this.VolumeToRestore.Used, 
                            this.VolumeToRestore.Size, 
                            0x07,
                            this.Machine, 
                            this.ScratchPad);
                    
                    this.AddSubtask(createMandatoryPartitions);
                    this.AddSubtask(createNewPartition);
                    partitionFunc = delegate { return createNewPartition.NewPartition; }; 
                }

                TaskCreateNewVolumeOnPartition createNewVolume = 
                    new TaskCreateNewVolumeOnPartition(
                    this.VolumeToRestore, 
                    partitionFunc, 
                    this.Machine, 
                    this.ScratchPad);

                Func<IVolume> targetVolumeFunc = delegate { return createNewVolume.NewVolume; };

                TaskApplyImageVolumeToVolume taskApplyImageToVolume = 
                    new TaskApplyImageVolumeToVolume(
                    this.VolumeToRestore, 
                    targetVolumeFunc, 
                    this.Machine,
                    this.ScratchPad);

                // Queue order matters: mandatory partitions, partition, volume, then apply, since
                // each later subtask takes an earlier one's output through its delegate.
                this.AddSubtask(createNewVolume);
                this.AddSubtask(taskApplyImageToVolume);

                // TrySubtasks runs the queued plan on the scratch pad; a false result is passed up
                // with no reason added at this level.
                if (!base.TrySubtasks())
                {
                    return false; 
                }

                return true;
            }
            catch (Exception e)
            {
                // Every exception, including the TelriRoException thrown above, is wrapped once
                // more.
                throw new TelriRoException("Failure while checking to see if TaskApplyImageVolumeToDisk task is allowed.", e); 
            }
        }
        
        /// <summary>
        /// True when any task from GetChildren is in NeedsConfirmation; otherwise this task's own
        /// flag decides.
        /// </summary>
        internal override bool CheckNeedsConfirmation()
        {
            foreach (ITask child in this.GetChildren())
            {
                if (child.CurrentState == TaskState.NeedsConfirmation)
                {
                    return true; 
                }
            }

            return this.NeedsConfirmation;
        }

        /// <summary>
        /// Empty: this task changes nothing by itself, and its plan lives in the subtasks queued by
        /// CheckAllowed.
        /// </summary>
        internal override void DoTask()
        {
        }

        internal override void UndoTask()
        {
        }
        
        internal override void CancelTask()
        {
        }
        
        internal override void ConfirmTask()
        {
        }
        
        /// <summary>
        /// Tolerates a null image, an empty drive letter and a null target; for example, letter D
        /// and disk 1 give "Volume to restore : D  Target disk -  disk number : 1".
        /// </summary>
        internal override string CurrentConfiguration()
        {
            try
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append("Volume to restore : ");
                if (this.VolumeToRestore == null)
                {
                    sb.Append("(NULL)");
                }
                else if (string.IsNullOrEmpty(this.VolumeToRestore.DriveLetter))
                {
                    sb.Append("drive letter is null or empty");
                }
                else
                {
                    sb.Append(this.VolumeToRestore.DriveLetter);
                }

                sb.Append("  Target disk - ");
                if (this.Target == null)
                {
                    sb.Append("(NULL)");
                }
                else
                {
                    sb.Append(" disk number : " + this.Target.Number.ToString());
                }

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
    }
}
