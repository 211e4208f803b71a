/*
 * Plans restoring an image volume into one segment of a disk. CheckAllowed works on the segment's
 * copy in a scratch-pad clone of the machine. It requires a BCD store with a boot manager, enough
 * room for the image's used data and a passing RestoreAllowedTo check. It queues a partition
 * create when the segment has none, always queues an apply to partition, and dry-runs them through
 * TrySubtasks. The Do, Undo, Cancel and Confirm overrides are empty.
 */
namespace MelneRa.TelriRo.RecoveryApp.Tasks
{
    using System;

    using MelneRa.TelriRo.Common.Exceptions;
    using MelneRa.TelriRo.RecoveryApp.PlatformModel;

    public class TaskApplyImageVolumeToDiskSegment : TaskBase
    {
        /// <summary>
        /// Delegate read on each Target access; the internal constructor lets a parent defer which
        /// segment is meant.
        /// </summary>
        private readonly Func<IDiskSegment> targetFunc; 

        /// <summary>
        /// Cached from Target when CheckAllowed starts; it supplies the Offset for a new partition
        /// and the Disk check in CurrentConfiguration.
        /// </summary>
        private IDiskSegment targetDiskSegment;

        public TaskApplyImageVolumeToDiskSegment(IImageVolume volumeToRestore, IDiskSegment target, IMachine machine)
            : base(volumeToRestore, machine)
        {
            this.targetDiskSegment = target;
            this.targetFunc = delegate { return target; }; 
        }

        internal TaskApplyImageVolumeToDiskSegment(IImageVolume volumeToRestore, Func<IDiskSegment> target, IMachine machine, IMachine scratchPad)
            : base(volumeToRestore, machine, scratchPad)
        {
            this.targetFunc = target;
            this.targetDiskSegment = null; 
        }

        public IDiskSegment Target
        {
            get
            {
                return this.targetFunc();
            }
        }

        /// <summary>
        /// Dry-runs the restore against the scratch pad. Disallowed cases add a reason and return
        /// false, while lookup failures throw, and any exception comes back wrapped in
        /// TelriRoException.
        /// </summary>
        internal override bool CheckAllowed()
        {
            try
            {
                this.targetDiskSegment = this.Target;

                if (this.Target == null)
                {
                    this.AddReasonNotAllowed(ReasonNotAllowed.PriorTaskStepFailure);
                    return false;
                }

                if (this.ScratchPad == null)
                {
                    // Clones Machine only when no parent supplied a scratch pad; every subtask
                    // below receives the same clone.
                    this.ScratchPad = this.Machine.Clone(); 
                }

                // A miss throws, and the catch at the end rewraps it with the method's own
                // message.
                IDiskSegment scratchTarget = DiskManagementUtility.FindMatchingDiskSegmentIn(this.Target, this.ScratchPad);
                if (scratchTarget == null)
                {
                    throw new TelriRoException("Unable to find target disk segment in task workspace."); 
                }

                // Both the store and its boot manager must exist in the clone; if either is
                // missing, NoSystemVolumeFound is recorded.
                if (this.ScratchPad.BCDStore == null)
                {
                    this.AddReasonNotAllowed(ReasonNotAllowed.NoSystemVolumeFound);
                    return false;
                }

                if (this.ScratchPad.BCDStore.BootManager == null)
                {
                    this.AddReasonNotAllowed(ReasonNotAllowed.NoSystemVolumeFound);
                    return false;
                }

                // Compares the image's Used amount, not its Size, with the segment's Extent: Used
                // 60 against Extent 50 is refused, while Used 50 against Extent 50 passes.
                if (this.VolumeToRestore.Used > scratchTarget.Extent)
                {
                    this.AddReasonNotAllowed(ReasonNotAllowed.VolumeLargerThanTarget);
                    return false;
                }

                ReasonNotAllowed reasonNotAllowed;
                if (!TasksUtility.RestoreAllowedTo(scratchTarget, out reasonNotAllowed))
                {
                    this.AddReasonNotAllowed(reasonNotAllowed);
                    return false;
                }

                // A segment that is not yet a partition gets one created first, starting at the
                // segment's Offset and sized from Used and Size.
                if (scratchTarget.Partition == null)
                {
                    Func<IDisk> targetDiskFunc = delegate { return scratchTarget.Disk; };
                    ITask createNewPartition = null;
                    // Only MBR takes this branch; every other style is given a GPT partition.
                    if (scratchTarget.Disk.PartitionStyle == PartitionStyle.MBR)
                    {
                        // Convert.ToByte with base 16 accepts the 0x prefix, so this passes the
                        // byte 7, the same type value the whole-disk MBR path uses.
                        createNewPartition = new TaskCreateNewPartitionOnDiskMBR(
                            this.VolumeToRestore,
                            targetDiskFunc,
                            this.targetDiskSegment.Offset,
                            this.VolumeToRestore.Used,
                            this.VolumeToRestore.Size,
                            Convert.ToByte("0x07", 16),
                            this.Machine,
                            this.ScratchPad);
                    }
                    else
                    {
                        // The GPT partition gets a fresh GUID, the basic-data type and an empty
                        // label.
                        createNewPartition = new TaskCreateNewPartitionOnDiskGPT(
                            this.VolumeToRestore,
                            targetDiskFunc,
                            this.targetDiskSegment.Offset,
                            this.VolumeToRestore.Used,
                            this.VolumeToRestore.Size,
                            Guid.NewGuid(),
                            PartitionGPTConstants.GPTPartitionTypeBasicData,
                            0,
                            string.Empty,
                            this.Machine,
                            this.ScratchPad);
                    }

                    this.AddSubtask(createNewPartition);
                }

                // Read when the apply subtask asks for it, so it can reflect a partition from the
                // create subtask queued above instead of the null seen now.
                Func<IPartition> targetPartition = delegate { return scratchTarget.Partition; };
                this.AddSubtask(new TaskApplyImageVolumeToPartition(this.VolumeToRestore, targetPartition, this.Machine, this.ScratchPad));

                // A false from the dry run is passed up with no reason added at this level.
                if (!base.TrySubtasks())
                {
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                throw new TelriRoException("Failure while checking to see if TaskApplyImageVolumeToDiskSegment task is allowed.", e);
            }
        }
        
        /// <summary>
        /// True when any task from GetChildren waits in NeedsConfirmation; otherwise this task's
        /// own flag decides.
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
        /// Builds a one-line description for logs. TelriRoException passes through, and anything
        /// else is wrapped.
        /// </summary>
        internal override string CurrentConfiguration()
        {
            try
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append("Volume to restore : ");
                // A null VolumeToRestore throws here and surfaces as
                // UnexpectedExceptionCaughtException.
                sb.Append(this.VolumeToRestore.DriveLetter);
                sb.Append(" Size : " + this.VolumeToRestore.Size.ToString());
                sb.Append(" Used size : " + this.VolumeToRestore.Used.ToString());

                // Example: letter D, Size 100 and Used 40, on disk 2 at Offset 1024 with Extent
                // 4096, give "Volume to restore : D Size : 100 Used size : 40  Target segment -
                // Disk number : 2 Offset : 1024 Extent : 4096".
                sb.Append("  Target segment - ");
                if (this.Target == null)
                {
                    sb.Append("(NULL)");
                }
                else if (this.targetDiskSegment.Disk == null)
                {
                    sb.Append(" disk is (NULL)");
                }
                else
                {
                    sb.Append(" Disk number : " + this.Target.Disk.Number.ToString());
                    sb.Append(" Offset : " + this.Target.Offset.ToString());
                    sb.Append(" Extent : " + this.Target.Extent.ToString());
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
