using System;
using System.Linq;
using System.Text;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;

namespace MelneRa.TelriRo.RecoveryApp.Tasks
{
    /// <summary>
    /// Task that reformats an existing volume in the platform model: it sets the file system and
    /// label, then updates the MBR partition type so it matches the new file system. CheckAllowed
    /// rehearses this on the scratch pad, and DoTask repeats it on Machine.
    /// </summary>
    public class TaskFormatVolume : TaskBase
    {
        string oldFilesystemName;
        string oldLabel;
        string filesystemName;
        string label;
        Func<IVolume> targetFunc;
        IVolume targetVolume;

        /// <summary>
        /// Creates a new instance of a volume formatting task.
        /// </summary>
        /// <param name="volumeToRestore">The volume (from the backup image) that will be used to configure the formatting operation (e.g. file system, etc.)</param>
        /// <param name="target">The volume to be formatted by this task.</param>
        /// <param name="machine">The model of the running machine.  If volumeToRestore is not null, and machine does not already contain a model of the image contained in volumeToRestore then this will be added to the platform model.</param>
        public TaskFormatVolume(IImageVolume volumeToRestore, IVolume target, IMachine machine)
            : base(volumeToRestore, machine)
        {
            // The target is wrapped in a delegate so every constructor reads it the same way. The
            // internal overloads take a delegate that resolves the volume later, after earlier
            // subtasks have changed the model.
            targetFunc = () => { return target; };
            targetVolume = null;
            // The old values stay empty until DoTask records them, so UndoTask before DoTask
            // restores empty strings.
            oldFilesystemName = string.Empty;
            oldLabel = string.Empty;
            // VolumeToRestore is read without a null check here, so these constructors need a
            // non-null image volume.
            filesystemName = VolumeToRestore.FileSystem;
            label = VolumeToRestore.Label;
        }



        /// <summary>
        /// Creates a new instance of a volume formatting task with a scratch work area for testing.
        /// </summary>
        /// <param name="volumeToRestore">The volume (from the backup image) that will be used to configure the formatting operation (e.g. file system, etc.)</param>
        /// <param name="target">The volume to be formatted by this task.</param>
        /// <param name="machine">The model of the running machine.  If volumeToRestore is not null, and machine does not already contain a model of the image contained in volumeToRestore then this will be added to the platform model.</param>
        /// <param name="scratchPad">A IMachine object to use for preliminary checks and configuration.  If null, a new machine object will be created.</param>
        internal TaskFormatVolume(IImageVolume volumeToRestore, Func<IVolume> target, IMachine machine, IMachine scratchPad)
            : base(volumeToRestore, machine, scratchPad)
        {
            targetFunc = target;
            targetVolume = null;
            oldFilesystemName = string.Empty;
            oldLabel = string.Empty;
            filesystemName = VolumeToRestore.FileSystem;
            label = VolumeToRestore.Label;
        }



        /// <summary>
        /// Creates a new instance of a volume formatting task where a filesystem and label are specified rather than using the filesystem and label of a backup image.
        /// </summary>
        /// <param name="volumeToRestore">The volume (from the backup image) that will be used to configure the formatting operation (e.g. file system, etc.)</param>
        /// <param name="target">The volume to be formatted by this task.</param>
        /// <param name="filesystemName">The filesystem to be used when formatting the volume.</param>
        /// <param name="label">The volume label to be used when formatting the volume.</param>
        /// <param name="machine">The model of the running machine.  If volumeToRestore is not null, and machine does not already contain a model of the image contained in volumeToRestore then this will be added to the platform model.</param>
        internal TaskFormatVolume(IImageVolume volumeToRestore, IVolume target, string filesystemName, string label, IMachine machine)
            : base(volumeToRestore, machine)
        {
            targetFunc = () => { return target; };
            targetVolume = null;
            oldFilesystemName = string.Empty;
            oldLabel = string.Empty;
            // This overload takes the file system and label from the caller, so VolumeToRestore
            // only supplies base configuration.
            this.filesystemName = filesystemName;
            this.label = label;
        }



        /// <summary>
        /// Creates a new instance of a volume formatting task where a filesystem and label are specified rather than using the filesystem and label of a backup image.
        /// </summary>
        /// <param name="volumeToRestore">The volume (from the backup image) that will be used to configure the formatting operation (e.g. file system, etc.)</param>
        /// <param name="target">The volume to be formatted by this task.</param>
        /// <param name="filesystemName">The filesystem to be used when formatting the volume.</param>
        /// <param name="label">The volume label to be used when formatting the volume.</param>
        /// <param name="machine">The model of the running machine.  If volumeToRestore is not null, and machine does not already contain a model of the image contained in volumeToRestore then this will be added to the platform model.</param>
        /// <param name="scratchPad">A IMachine object to use for preliminary checks and configuration.  If null, a new machine object will be created.</param>
        internal TaskFormatVolume(IImageVolume volumeToRestore, Func<IVolume> target, string filesystemName, string label, IMachine machine, IMachine scratchPad)
            : base(volumeToRestore, machine, scratchPad)
        {
            targetFunc = target;
            targetVolume = null;
            oldFilesystemName = string.Empty;
            oldLabel = string.Empty;
            this.filesystemName = filesystemName;
            this.label = label;
        }



        public IVolume Target
        {
            // This is evaluated on each access, so it can return a different or null volume as the
            // model changes.
            get { return targetFunc(); }
        }



        public string FileSystem
        {
            get { return filesystemName; }
        }



        public string Label
        {
            get { return label; }
        }



        //  Checks to see if formatting the volume is allowed.
        internal override bool CheckAllowed()
        {
            try
            {
                // A null target means whatever task was meant to produce the volume did not do so.
                // That is reported as a prior step failure, not thrown.
                targetVolume = Target;
                if (Target == null)
                {
                    AddReasonNotAllowed(ReasonNotAllowed.PriorTaskStepFailure);
                    return false;
                }

                // Checks run against a clone, so the real Machine is not touched until DoTask.
                if (ScratchPad == null) ScratchPad = Machine.Clone();

                IVolume scratchTarget = DiskManagementUtility.FindMatchingVolumeIn(Target, ScratchPad);
                if (scratchTarget == null) throw new TelriRoException("Unable to find target volume in task workspace.");


                ReasonNeedsConfirmation rnc;
                // Confirmation is recorded even when the overwrite is later refused, so the user
                // sees both reasons.
                if (TasksUtility.RemoveOrOverwriteNeedsConfirmationFor(scratchTarget, out rnc))
                {
                    AddReasonNeedsConfirmation(rnc);
                }



                bool allowed = true;
                ReasonNotAllowed reasonNotAllowed;
                // Force skips only the overwrite-allowed check. The confirmation reasons and the
                // boot-entry subtasks still apply.
                if (this.Force == false && TasksUtility.RemoveOrOverwriteAllowedFor(scratchTarget, out reasonNotAllowed) == false)
                {
                    AddReasonNotAllowed(reasonNotAllowed);
                    allowed = false;
                }



                // Every boot entry that lives on the target is removed before formatting, in three
                // passes: Boot applications, then the Windows Boot Manager, then everything else.
                // This order lets the manager go only after the entries it boots are gone.
                IBCDApplication[] apps = scratchTarget.GetBCDApplications();



                //  First delete any boot apps in the store.
                foreach (IBCDApplication app in apps)
                {
                    if (app.ApplicationType == BCDApplicationType.OSLoader)
                    {
                        // The store is looked up again when the subtask runs instead of being
                        // captured now, because earlier removals can change it.
                        Func<IBCDStore> store = () => { return TasksUtility.BCDStoreForVolume(scratchTarget); };
                        Func<IBCDApplication> ia = () => { return app; };
                        Func<IVolume> v = () => { return scratchTarget; };
                        TaskRemoveBCDApplication removeApp = new TaskRemoveBCDApplication(this.VolumeToRestore, ia, store, v, this.Machine, this.ScratchPad);
                        removeApp.Force = this.Force;
                        AddSubtask(removeApp);
                    }
                }



                //  then delete boot manager (bootmgr) in the store.
                foreach (IBCDApplication app in apps)
                {
                    if (app.ApplicationType == BCDApplicationType.BootManager)
                    {
                        Func<IBCDStore> store = () => { return TasksUtility.BCDStoreForVolume(scratchTarget); };
                        Func<IBCDApplication> ia = () => { return app; };
                        Func<IVolume> v = () => { return scratchTarget; };
                        TaskRemoveBCDApplication removeApp = new TaskRemoveBCDApplication(this.VolumeToRestore, ia, store, v, this.Machine, this.ScratchPad);
                        removeApp.Force = this.Force;
                        AddSubtask(removeApp);
                    }
                }



                //  finally delete non-boot-manager and non-boot apps in the store. A resume application
                //  that a loader above refers to is left out: the store removes it with that loader.
                foreach (IBCDApplication app in apps)
                {
                    if (app.ApplicationType != BCDApplicationType.BootManager && app.ApplicationType != BCDApplicationType.OSLoader
                        && !(app.ApplicationType == BCDApplicationType.Resume && apps.Any(loader => loader.ApplicationType == BCDApplicationType.OSLoader && ((BCDObject)loader).RefersTo((IBCDObject)app))))
                    {
                        Func<IBCDStore> store = () => { return TasksUtility.BCDStoreForVolume(scratchTarget); };
                        Func<IBCDApplication> ia = () => { return app; };
                        Func<IVolume> v = () => { return scratchTarget; };
                        TaskRemoveBCDApplication removeApp = new TaskRemoveBCDApplication(this.VolumeToRestore, ia, store, v, this.Machine, this.ScratchPad);
                        removeApp.Force = this.Force;
                        AddSubtask(removeApp);
                    }
                }



                // The subtasks are always tried, even if the overwrite check already failed, so
                // their reasons and confirmations are collected too.
                if (TrySubtasks() == false) allowed = false;
                if (allowed)
                {
                    // Note: setting filesystem to NTFS should change FileSystem to one of NTFS, FAT, or FAT32 as appropriate
                    scratchTarget.FileSystem = filesystemName;
                    scratchTarget.Name = label;


                    //  Well, after we format the volume, we need to update the MBR to reflect the new file system...
                    //  MBR Partition Types
                    //  see : http://en.wikipedia.org/wiki/Master_boot_record#Partition_entries
                    //
                    //  0x06	FAT16 with more than 65,535 sectors
                    //		(32 MiB)
                    //
                    //	0x07	Install File System
                    //			This is also (NTFS, exFAT).
                    //			(install only)
                    //
                    //	0x0B	FAT32			
                    //
                    foreach (IPartition p in scratchTarget.GetPartitions())
                    {
                        if (p is IPartitionMBR)
                        {
                            IPartitionMBR mbr = p as IPartitionMBR;
                            // Only partitions currently typed 0x06 are retyped. Other MBR types
                            // and non-MBR partitions stay as they are.
                            if (mbr.MBRPartitionType == 0x06)
                            {
                                if (filesystemName == "NTFS") mbr.MBRPartitionType = 0x07;
                                else if (filesystemName == "FAT32") mbr.MBRPartitionType = 0x0B;
                                else if (filesystemName == "FAT")
                                {
                                    // FAT keeps 0x06 above 32 MiB (33554432 bytes) and falls back
                                    // to 0x04 at or below it. For example, a 16 MiB FAT partition
                                    // becomes 0x04.
                                    if (p.DiskSegment.Extent > 32 * 1024 * 1024) mbr.MBRPartitionType = 0x06;
                                    else mbr.MBRPartitionType = 0x04;
                                }
                                else mbr.MBRPartitionType = 0x06;
                            }
                        }
                    }
                }
                return allowed;
            }
            catch (TelriRoException)
            {
                // Domain exceptions pass through unchanged. Anything else is wrapped with context
                // about which step failed.
                throw;
            }
            catch (Exception ex)
            {
                throw new UnexpectedExceptionCaughtException("Checking if formatting a volume is allowed.", ex);
            }
        }



        //  Checks if the task needs confirmation from the user.  Will return TRUE, if the task has a child task what needs confirmation.
        internal override bool CheckNeedsConfirmation()
        {
            // A child waiting for confirmation makes the parent wait too, even if this task itself
            // needs none.
            foreach (ITask t in GetChildren())
            {
                if (t.CurrentState == TaskState.NeedsConfirmation) return true;
            }
            return NeedsConfirmation;
        }



        //  Mainline for formatting a volume.
        internal override void DoTask()
        {
            try
            {
                // This resolves the scratch target's counterpart in the real Machine. The work is
                // done on that copy, not on the scratch one.
                IVolume tgt = DiskManagementUtility.FindMatchingVolumeIn(Target, Machine);
                if (tgt == null) throw new TelriRoException("Unable to find target volume in the platform model.");
                // The previous file system and label are saved before being overwritten, for
                // UndoTask.
                oldFilesystemName = tgt.FileSystem;
                oldLabel = tgt.Name;

                //  Note: setting the "file system" to "NTFS" will actually create "NTFS" or "FAT" or "FAT32" in the tgt.FileSystem property based on cluster size.
                tgt.FileSystem = filesystemName;
                tgt.Name = label;



                //  Well, after we format the volume, we need to update the MBR to reflect the new file system...
                //  MBR Partition Types
                //  see : http://en.wikipedia.org/wiki/Master_boot_record#Partition_entries
                //
                //  0x06	FAT16 with more than 65,535 sectors
                //		(32 MiB)
                //
                //	0x07	Install File System
                //			This is also (NTFS, exFAT).
                //			(install only)
                //
                //	0x0B	FAT32			
                //
                foreach (IPartition p in tgt.GetPartitions())
                {
                    if (p is IPartitionMBR)
                    {
                        IPartitionMBR mbr = p as IPartitionMBR;
                        if (mbr.MBRPartitionType == 0x06)
                        {
                            if (filesystemName == "NTFS") mbr.MBRPartitionType = 0x07;
                            else if (filesystemName == "FAT32") mbr.MBRPartitionType = 0x0B;
                            else if (filesystemName == "FAT")
                            {
                                if (p.DiskSegment.Extent > 32 * 1024 * 1024) mbr.MBRPartitionType = 0x06;
                                else mbr.MBRPartitionType = 0x04;
                            }
                            else mbr.MBRPartitionType = 0x06;
                        }
                    }
                }
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new UnexpectedExceptionCaughtException("Formatting a volume.", ex);
            }
        }



        //  Un-does the formatting of a volume.
        internal override void UndoTask()
        {
            try
            {
                // Undo restores only the file system and label; MBR partition types changed by
                // DoTask are not put back.
                IVolume tgt = DiskManagementUtility.FindMatchingVolumeIn(Target, Machine);
                tgt.FileSystem = this.oldFilesystemName;
                tgt.Name = this.oldLabel;
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new UnexpectedExceptionCaughtException("Undoing the formatting of a volume.", ex);
            }
        }



        //  Cancels processing.
        internal override void CancelTask()
        {
        }



        //  Confirms processing.
        internal override void ConfirmTask()
        {
        }



        //  Gets the current configuration of the task as a string.
        internal override string CurrentConfiguration()
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("Volume to restore : ");
                if (VolumeToRestore == null) sb.Append("(NULL)");
                else if (String.IsNullOrEmpty(VolumeToRestore.DriveLetter)) sb.Append("drive letter is null or empty");
                else sb.Append(VolumeToRestore.DriveLetter);

                sb.Append("  Volume to format : ");
                if (Target == null) sb.Append("(NULL)");
                else if (Target.NTDevice == null) sb.Append("NT device is (NULL)");
                else if (string.IsNullOrEmpty(Target.NTDevice.Name)) sb.Append("NT device name is null or empty");
                else sb.Append(Target.NTDevice.Name);

                // The file system shown comes from VolumeToRestore, so it can differ from the one
                // actually applied when the overloads taking an explicit name were used.
                if (VolumeToRestore != null)
                {
                    sb.Append("  New file system : ");
                    if (String.IsNullOrEmpty(VolumeToRestore.FileSystem)) sb.Append("file system name is null or empty");
                    else sb.Append(VolumeToRestore.FileSystem);
                }
                return sb.ToString();
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new UnexpectedExceptionCaughtException("Retrieving current configuration for task.", ex);
            }
        }
    }
}
