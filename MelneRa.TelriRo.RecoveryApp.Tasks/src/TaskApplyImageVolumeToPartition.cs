/*
 * Plans and applies restoring an image volume onto an existing partition. CheckAllowed works on a
 * scratch-pad clone: it checks the boot manager and RestoreAllowedTo. When the partition has no
 * volume, it queues a new one and presets the clone's MBR type byte from the image's file system.
 * It then queues the apply to volume and dry-runs both. DoTask works on the live Machine model
 * instead, saving the partition's MBR type byte and writing one chosen by the same file-system
 * rules, and UndoTask writes the saved byte back. Partitions that are not MBR pass through both
 * unchanged.
 */
namespace MelneRa.TelriRo.RecoveryApp.Tasks
{
    using System;
    using MelneRa.TelriRo.Common.Exceptions;
    using MelneRa.TelriRo.RecoveryApp.PlatformModel;

    public class TaskApplyImageVolumeToPartition : TaskBase
    {
        /// <summary>
        /// Cached from Target when CheckAllowed starts; on the internal-constructor path it is null
        /// until then.
        /// </summary>
        private IPartition targetPartition;

        /// <summary>
        /// Delegate read on each Target access, letting a parent pass a partition that does not
        /// exist yet when this task is built.
        /// </summary>
        private readonly Func<IPartition> targetFunc;

        /// <summary>
        /// Type byte saved by DoTask for UndoTask; it starts at 6, so an UndoTask on an MBR
        /// partition before any DoTask writes 6.
        /// </summary>
        private byte originalMBRPartitionType;

        public TaskApplyImageVolumeToPartition(IImageVolume volumeToRestore, IPartition target, IMachine machine)
            : base(volumeToRestore, machine)
        {
            this.targetPartition = target;
            this.targetFunc = delegate { return target; };
            this.originalMBRPartitionType = 6; 
        }

        internal TaskApplyImageVolumeToPartition(IImageVolume volumeToRestore, Func<IPartition> target, IMachine machine, IMachine scratchPad)
            : base(volumeToRestore, machine, scratchPad)
        {
            this.targetFunc = target;
            this.targetPartition = null;
            this.originalMBRPartitionType = 6;
        }

        public IPartition Target
        {
            get
            {
                return this.targetFunc();
            }
        }
        
        /// <summary>
        /// Dry-runs the restore on the scratch pad. Disallowed cases add a reason, and errors are
        /// wrapped in TelriRoException.
        /// </summary>
        internal override bool CheckAllowed()
        {
            try
            {
                this.targetPartition = this.Target;

                if (this.Target == null)
                {
                    this.AddReasonNotAllowed(ReasonNotAllowed.PriorTaskStepFailure);
                    return false;
                }

                if (this.ScratchPad == null)
                {
                    // Clones Machine only when no parent supplied a scratch pad; both subtasks
                    // below receive the same clone.
                    this.ScratchPad = this.Machine.Clone(); 
                }

                // A miss throws, and the catch at the end rewraps it.
                IPartition scratchTarget = DiskManagementUtility.FindMatchingPartitionIn(this.Target, this.ScratchPad);
                if (scratchTarget == null)
                {
                    throw new TelriRoException("Unable to find target partition in task workspace."); 
                }

                // The store and its boot manager must both exist in the clone; if either is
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

                ReasonNotAllowed reasonNotAllowed;
                if (!TasksUtility.RestoreAllowedTo(scratchTarget, out reasonNotAllowed))
                {
                    this.AddReasonNotAllowed(reasonNotAllowed);
                    return false;
                }

                // Only a partition without a volume gets a create-volume subtask; an existing
                // volume is applied to directly.
                if (scratchTarget.Volume == null)
                {
                    Func<IPartition> scratchPartition = delegate { return scratchTarget; }; 

                    // Queued before the apply subtask, which looks the volume up through the
                    // delegate below.
                    this.AddSubtask(new TaskCreateNewVolumeOnPartition(this.VolumeToRestore, scratchPartition, this.Machine, this.ScratchPad));

                    // For MBR, the clone's type byte is preset by the same file-system rules
                    // DoTask uses on the live model, so the dry run sees that value.
                    if (scratchTarget is IPartitionMBR)
                    {
                        IPartitionMBR scratchTargetMBR = scratchTarget as IPartitionMBR;
                        string fsType = string.Empty; 
                        // A null image leaves fsType empty, which falls to the final else and
                        // picks 0x06.
                        if (this.VolumeToRestore != null)
                        {
                            fsType = this.VolumeToRestore.FileSystem;
                        }

                        // String equality is exact and case-sensitive, so "ntfs" or "Fat32" also
                        // end in the 0x06 default.
                        if (fsType == "NTFS")
                        {
                            scratchTargetMBR.MBRPartitionType = 0x07; // according to Microsoft, this is set during volume formatting and will be overwritten if it's set prior. 
                        }
                        else if (fsType == "FAT32")
                        {
                            scratchTargetMBR.MBRPartitionType = 0x0B; // according to Microsoft, this is set during volume formatting and will be overwritten if it's set prior. 
                        }
                        else if (fsType == "FAT")
                        {
                            // 32 * 1024 * 1024 = 33,554,432: an extent of 33,554,433 or more picks
                            // 0x06, and anything up to 33,554,432 picks 0x04.
                            if (scratchTarget.DiskSegment.Extent > ((ulong)32 * 1024 * 1024))
                            {
                                scratchTargetMBR.MBRPartitionType = 0x06; 
                            }
                            else
                            {
                                scratchTargetMBR.MBRPartitionType = 0x04; 
                            }
                        }
                        else
                        {
                            scratchTargetMBR.MBRPartitionType = 0x06; 
                        }
                    }
                }

                // Read when the apply subtask asks for it, so it can see a volume from the create
                // subtask queued above instead of the null present now.
                Func<IVolume> scratchVolume = delegate { return scratchTarget.Volume; }; 

                this.AddSubtask(new TaskApplyImageVolumeToVolume(this.VolumeToRestore, scratchVolume, this.Machine, this.ScratchPad));

                // A false from the dry run is passed up with no reason added here.
                if (!base.TrySubtasks())
                {
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                // Every exception, including the lookup failure above, is wrapped with this
                // message.
                throw new TelriRoException("Failure while checking to see if applying a backup image to a partition is allowed.", e); 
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

        internal override void DoTask()
        {
            try
            {
                // Looks the partition up in Machine, not the scratch pad, so the type change below
                // lands on the live model; a miss throws a TelriRoException that passes through
                // unwrapped.
                IPartition scratchTarget = DiskManagementUtility.FindMatchingPartitionIn(this.Target, this.Machine);

                if (scratchTarget == null)
                {
                    throw new TelriRoException("Unable to find target partition in the platform model."); 
                }

                if (scratchTarget is IPartitionMBR)
                {
                    IPartitionMBR TargetMBR = scratchTarget as IPartitionMBR;
                    // Saved before any overwrite so UndoTask can put back the exact prior byte.
                    this.originalMBRPartitionType = TargetMBR.MBRPartitionType;

                    string fsType = string.Empty;
                    if (this.VolumeToRestore != null)
                    {
                        fsType = this.VolumeToRestore.FileSystem;
                    }

                    if (fsType == "NTFS")
                    {
                        TargetMBR.MBRPartitionType = 0x07; // according to Microsoft, this is set during volume formatting and will be overwritten if it's set prior. 
                    }
                    else if (fsType == "FAT32")
                    {
                        TargetMBR.MBRPartitionType = 0x0B; // according to Microsoft, this is set during volume formatting and will be overwritten if it's set prior. 
                    }
                    else if (fsType == "FAT")
                    {
                        // Same threshold as in CheckAllowed, but measured on Target's segment
                        // rather than the clone's.
                        if (this.Target.DiskSegment.Extent > ((ulong)32 * 1024 * 1024))
                        {
                            TargetMBR.MBRPartitionType = 0x06; 
                        }
                        else
                        {
                            TargetMBR.MBRPartitionType = 0x04; 
                        }
                    }
                    else
                    {
                        TargetMBR.MBRPartitionType = 0x06;
                    }
                }
            }
            catch (TelriRoException)
            {
                throw; 
            }
            catch (Exception e)
            {
                throw new UnexpectedExceptionCaughtException("Creating a new volume.", e); 
            }
        }
        
        /// <summary>
        /// Reverses DoTask on the live model by writing originalMBRPartitionType back to an MBR
        /// partition; there is no catch here, so a failed lookup or delegate error reaches the
        /// caller unwrapped.
        /// </summary>
        internal override void UndoTask()
        {
            IPartition scratchTarget = DiskManagementUtility.FindMatchingPartitionIn(this.Target, this.Machine);

            if (scratchTarget == null)
            {
                throw new TelriRoException("Unable to find target partition in the platform model.");
            }

            if (scratchTarget is IPartitionMBR)
            {
                IPartitionMBR TargetMBR = scratchTarget as IPartitionMBR;
                TargetMBR.MBRPartitionType = this.originalMBRPartitionType;
            }
        }
        
        /// <summary>
        /// Empty: cancel and confirm leave the partition's type byte as it is.
        /// </summary>
        internal override void CancelTask()
        {
        }
        
        internal override void ConfirmTask()
        {
        }
        
        /// <summary>
        /// Tolerates a null image, an empty drive letter, and a null target, segment or disk; for
        /// example, letter E on disk 0 at Offset 1048576 gives "Volume to restore : E  Target
        /// partition -  Disk number : 0 Offset : 1048576".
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

                sb.Append("  Target partition - ");
                if (this.Target == null)
                {
                    sb.Append("(NULL)");
                }
                else if (this.Target.DiskSegment == null)
                {
                    sb.Append("disk segment is (NULL)");
                }
                else if (this.Target.DiskSegment.Disk == null)
                {
                    sb.Append("disk segment disk is (NULL)");
                }
                else
                {
                    sb.Append(" Disk number : " + this.Target.DiskSegment.Disk.Number.ToString());
                    sb.Append(" Offset : " + this.Target.DiskSegment.Offset.ToString());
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
