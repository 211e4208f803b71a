using System;
using System.IO;
using System.Linq;
using System.Text;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;

namespace MelneRa.TelriRo.RecoveryApp.Tasks
{
    /// <summary>
    /// A task to apply a bounded existing volume and with an image volume.  This task will format the target volume before applying the image.
    /// </summary>
    public class TaskApplyImageVolumeToVolume : TaskBase
    {
        /// <summary>
        /// Task that restores one image volume onto an existing volume. It queues formatting,
        /// writing, drive-letter assignment and, for images with an OS configuration, a new boot
        /// entry.
        /// </summary>
        Func<IVolume> targetFunc;
        IVolume targetVolume;



        /// <summary>
        /// Creates a new instance of a task for applying an existing image volume to an existing target volume.  The volumes must be exactly the same size.
        /// </summary>
        /// <param name="volumeToRestore">The SINGLE image volume to be applied.</param>
        /// <param name="target">An existing volume that is to have the image applied.</param>
        /// <param name="machine">The model of the running machine.  If any image volumes are not already contained in the machine model, then they will be added to the machine model.</param>
        public TaskApplyImageVolumeToVolume(IImageVolume volumeToRestore, IVolume target, IMachine machine)
            : base(volumeToRestore, machine)
        {
            // Only this constructor fills targetVolume up front. The delegate overload leaves it
            // null until CheckAllowed runs.
            this.targetVolume = target;
            targetFunc = () => { return target; };
        }



        /// <summary>
        /// Creates a new instance of a task for applying an image volume to an existing target volume with a scratch area for testing.  The volumes must be exactly the same size.
        /// </summary>
        /// <param name="volumeToRestore">The SINGLE image volume to be applied.</param>
        /// <param name="target">An existing volume that is to have the image applied.</param>
        /// <param name="machine">The model of the running machine.  If any image volumes are not already contained in the machine model, then they will be added to the machine model.</param>
        /// <param name="scratchPad">A IMachine object to use for preliminary checks and configuration.  If null, a new machine object will be created.</param>
        internal TaskApplyImageVolumeToVolume(IImageVolume volumeToRestore, Func<IVolume> target, IMachine machine, IMachine scratchPad)
            : base(volumeToRestore, machine, scratchPad)
        {
            targetFunc = target;
            targetVolume = null;
        }



        public IVolume Target
        {
            get { return targetFunc(); }
        }



        /// <summary>
        ///  Checks if applying a backup image to a target volume is allowed.
        /// </summary>
        /// <returns>True if allowed.  Otherwise returns false.</returns>
        internal override bool CheckAllowed()
        {
            try
            {
                targetVolume = Target;
                if (Target == null)
                {
                    AddReasonNotAllowed(ReasonNotAllowed.PriorTaskStepFailure);
                    return false;
                }

                if (ScratchPad == null) ScratchPad = Machine.Clone();

                IVolume scratchTarget = DiskManagementUtility.FindMatchingVolumeIn(Target, ScratchPad);
                if (scratchTarget == null) throw new TelriRoException("Unable to find target volume in task workspace.");

                // Restoring needs a boot manager in the scratch pad's BCD store. Without one the
                // restore is refused as having no system volume.
                if (this.ScratchPad.BCDStore == null)
                {
                    AddReasonNotAllowed(ReasonNotAllowed.NoSystemVolumeFound);
                    return false;
                }

                if (this.ScratchPad.BCDStore.BootManager == null)
                {
                    AddReasonNotAllowed(ReasonNotAllowed.NoSystemVolumeFound);
                    return false;
                }

                //  If the image store is a sub-directory of target, then don't allow it.
                IImageFile imageFile = VolumeToRestore.ImageFile;
                string destinationPath = string.Empty;
                if (imageFile != null)
                {
                    // This is the directory that holds the image file. The restore is refused if
                    // that directory would be wiped by formatting the target.
                    destinationPath = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(imageFile.Path));
                }
                // When the image file is null, destinationPath is empty and IsSubdirectoryOf
                // returns false, so no store conflict is reported.
                if (!String.IsNullOrEmpty(scratchTarget.DriveLetter) && IsSubdirectoryOf(scratchTarget.DriveLetter, destinationPath))
                {
                    AddReasonNotAllowed(ReasonNotAllowed.VolumeIncludesImageStore);
                    return false;
                }



                //  If, for some reason, the image store is mounted beneath the scratchTarget, we don't want to allow applying the target!
                foreach (string s in scratchTarget.GetMountPoints())
                {
                    if (IsSubdirectoryOf(s, destinationPath))
                    {
                        AddReasonNotAllowed(ReasonNotAllowed.VolumeIncludesImageStore);
                        return false;
                    }
                }



                ReasonNotAllowed rna;
                if (!TasksUtility.RestoreAllowedTo(scratchTarget, out rna))
                {
                    AddReasonNotAllowed(rna);
                    return false;
                }



                if (imageFile != null && imageFile.OSConfiguration != null)
                {
                    //  There is an OS configuration in the backup file.  Need to check if we allow booting from the target volume.
                    if (!TasksUtility.BootAllowedFor(this.ScratchPad, scratchTarget, out rna))
                    {
                        AddReasonNotAllowed(rna);
                        return false;
                    }
                }



                // All subtasks share one delegate for the scratch target, so they act on the same
                // workspace volume.
                Func<IVolume> ifnsv = () => { return scratchTarget; };



                // Order matters here: format, then write the image, then assign the drive letter,
                // and only after that add the boot entry.
                AddSubtask(new TaskFormatVolume(VolumeToRestore, ifnsv, this.Machine, this.ScratchPad));
                AddSubtask(new TaskWriteImageToVolume(VolumeToRestore, ifnsv, this.Machine, this.ScratchPad));
                AddSubtask(new TaskAssignImageVolumeDriveLetter(VolumeToRestore, ifnsv, this.Machine, this.ScratchPad));



                if (imageFile != null)
                {
                    //  There is an OS configuration in the backup file.  Add a boot entry for the restored volume.
                    if (imageFile.OSConfiguration != null)
                    {
                        // The store is read from the scratch pad when the subtask runs, not
                        // captured at this point.
                        Func<IBCDStore> ifcswe = () => { return this.ScratchPad.BCDStore; };
                        AddSubtask(new TaskCreateNewBCDStoreBootEntry(VolumeToRestore, ifcswe, this.Machine, this.ScratchPad));
                    }
                }



                bool allowed = TrySubtasks();
                if (allowed)
                {
                    //  If the child tasks were allowed, then link the volume to be restored to the scratch pad's version of the target volume.
                    Volume tmpvol = scratchTarget as Volume;
                    tmpvol.ImageVolume = VolumeToRestore;
                }
                return allowed;
            }
            catch (Exception ex)
            {
                // Unlike the other methods, every exception here is wrapped in TelriRoException,
                // including TelriRoException itself.
                throw new TelriRoException("Failure while checking to see if applying a backup image to a volume is allowed.", ex);
            }
        }



        /// <summary>
        /// Checks if the task needs confirmation from the user.
        /// </summary>
        /// <returns>TRUE if confirmation is needed.  Otherwise returns false.</returns>
        internal override bool CheckNeedsConfirmation()
        {
            foreach (ITask t in GetChildren())
            {
                if (t.CurrentState == TaskState.NeedsConfirmation) return true;
            }
            return NeedsConfirmation;
        }



        internal override void DoTask()
        {
            try
            {
                IVolume tgt = DiskManagementUtility.FindMatchingVolumeIn(Target, Machine);
                if (tgt == null) throw new TelriRoException("Unable to find target volume in the platform model.");
                // This assumes the model's volumes are the concrete Volume and ImageVolume types.
                // Any other implementation would fail here with a null reference, which gets
                // wrapped as unexpected.
                Volume vol = tgt as Volume;
                vol.ImageVolume = this.VolumeToRestore;

                ImageVolume iv = VolumeToRestore as ImageVolume;
                iv.WasRestored = true;
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new UnexpectedExceptionCaughtException("Applying a backup image to a volume.", ex);
            }
        }



        //  Un-does the application of a backup image to a volume.
        internal override void UndoTask()
        {
            try
            {
                // Undo goes through the matching volume in Machine that DoTask changed.
                Volume vol = DiskManagementUtility.FindMatchingVolumeIn(Target, Machine) as Volume;
                vol.ImageVolume = null;

                ImageVolume iv = VolumeToRestore as ImageVolume;
                iv.WasRestored = false;
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new UnexpectedExceptionCaughtException("Un-doing the application of a backup image to a volume.", ex);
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
                sb.Append(VolumeToRestore.DriveLetter);

                sb.Append("  Target volume : ");
                if (Target == null) sb.Append("(NULL)");
                else if (Target.NTDevice == null) sb.Append("NT device is (NULL)");
                else if (string.IsNullOrEmpty(Target.NTDevice.Name)) sb.Append("NT device name is null or empty");
                else sb.Append(Target.NTDevice.Name);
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



        /// <summary>
        /// Checks if the child path is a sub-directory of the parent path.
        /// </summary>
        /// <param name="parent">The proposed parent directory.</param>
        /// <param name="child">The proposed child directory.</param>
        /// <returns>True if the child is a sub-directory of the parent.  Returns false otherwise.</returns>
        private bool IsSubdirectoryOf(string parent, string child)
        {
            bool isSubdirectory = false;
            try
            {
                // Paths are compared by walking the child's ancestors up to the root and matching
                // FullName as strings, ignoring case. For example, D:\ and D:\imgs\a match at the second
                // step.
                DirectoryInfo pinfo = new DirectoryInfo(parent);
                DirectoryInfo cinfo = new DirectoryInfo(child);
                while (cinfo != null)
                {
                    if (string.Equals(cinfo.FullName, pinfo.FullName, StringComparison.OrdinalIgnoreCase))
                    {
                        isSubdirectory = true;
                        break;
                    }
                    cinfo = cinfo.Parent;
                }
                return isSubdirectory;
            }
            catch (Exception)
            {
                // An invalid or empty path counts as not being a subdirectory rather than causing
                // an error.
                return false;
            }
        }
    }
}
