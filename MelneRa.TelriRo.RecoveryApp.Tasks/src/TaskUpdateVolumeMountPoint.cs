/*
 * Moves a volume's mount point in a platform model: it removes the original mount point and adds
 * the updated one. Either string may be null or empty, and that half is then skipped, so the task
 * can also add only or remove only. CheckAllowed rehearses the change on a scratch-pad clone of
 * the machine, DoTask applies it to the real model, and UndoTask removes the updated mount point
 * and restores the original. A failure to remove a mount point that the volume does not have is
 * ignored in each of the three steps. For example, with a null original mount point, DoTask only
 * adds the updated one and UndoTask only removes it.
 */
using System;
using System.Text;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;

namespace MelneRa.TelriRo.RecoveryApp.Tasks
{
    /// <summary>
    /// Task that swaps one mount point on a volume for another, with checks, undo and a text
    /// summary.
    /// </summary>
    public class TaskUpdateVolumeMountPoint : TaskBase
    {
        #region Member Fields

        /// <summary>
        /// Deferred source of the volume; it is called each time Target is read.
        /// </summary>
        private Func<IVolume> targetFunc;
        private IVolume targetVolume;
        private string originalMountPoint;
        private string updatedMountPoint;

        #endregion Member Fields

        #region Constructors

        /// <summary>
        /// Wraps the given volume in a function that always returns it.
        /// </summary>
        public TaskUpdateVolumeMountPoint(IVolume target, string originalMountPoint,
            string updatedMountPoint, IMachine machine)
            : base((IImageVolume)null, machine)
        {
            this.targetFunc = () => {return target;};
            this.targetVolume = null;
            this.originalMountPoint = originalMountPoint;
            this.updatedMountPoint = updatedMountPoint;
        } // end constructor

        /// <summary>
        /// Takes the volume as a function so it can be produced at run time, plus an optional
        /// scratch pad to check against.
        /// </summary>
        internal TaskUpdateVolumeMountPoint(Func<IVolume> target, string originalMountPoint,
            string updatedMountPoint, IMachine machine, IMachine scratchPad)
            : base((IImageVolume)null, machine, scratchPad)
        {
            this.targetFunc = target;
            this.targetVolume = null;
            this.originalMountPoint = originalMountPoint;
            this.updatedMountPoint = updatedMountPoint;
        } // end constructor

        #endregion Constructors

        #region Properties

        public IVolume Target
        {
            get { return this.targetFunc(); }
        } // end Target

        public string OriginalMountPoint
        {
            get { return this.originalMountPoint; }
        } // end OriginalMountPoint

        public string UpdatedMountPoint
        {
            get { return this.updatedMountPoint; }
        } // end UpdatedMountPoint

        #endregion Properties

        #region Methods

        /// <summary>
        /// Returns false only when the volume is null; otherwise it rehearses the change on the
        /// scratch pad and returns true, or throws if the volume cannot be matched there.
        /// </summary>
        internal override bool CheckAllowed()
        {
            try
            {
                this.targetVolume = this.Target;
                if (this.Target == null)
                {
                    this.AddReasonNotAllowed(ReasonNotAllowed.PriorTaskStepFailure);
                    return false;
                } // end if

                // The scratch pad is cloned from the machine only once, so the rehearsal never
                // changes the real model.
                if (this.ScratchPad == null)
                {
                    this.ScratchPad = this.Machine.Clone();
                } // end if

                IVolume actualVolume = DiskManagementUtility.FindMatchingVolumeIn(this.Target, this.ScratchPad);
                if (actualVolume == null)
                {
                    throw new TelriRoException("Unable to find target volume in task workspace.");
                } // end if

                if (string.IsNullOrEmpty(this.originalMountPoint) == false)
                {
                    try
                    {
                        // An original mount point that the volume lacks is not an error; the task
                        // still goes on to add the updated one.
                        actualVolume.RemoveMountPoint(this.originalMountPoint);
                    } // end try
                    catch (CannotRemoveMountPointFromVolumeNotFoundException)
                    {
                    } // end catch
                } // end if

                if (string.IsNullOrEmpty(this.updatedMountPoint) == false)
                {
                    actualVolume.AddMountPoint(this.updatedMountPoint);
                } // end if

                return true;
            } // end try
            catch (TelriRoException)
            {
                // Exceptions of the program's own type pass through unchanged; any other exception
                // is wrapped below with the step it happened in.
                throw;
            }
            catch (Exception exception)
            {
                throw new UnexpectedExceptionCaughtException(
                    "Checking if a volume mount point change is allowed.", exception);
            } // end catch
        } // end CheckAllowed

        /// <summary>
        /// True when any child task is waiting for confirmation; otherwise it falls back to this
        /// task's own flag.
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
        } // end CheckNeedsConfirmation

        /// <summary>
        /// Applies the same removal and addition as the rehearsal, but on the real machine model.
        /// </summary>
        internal override void DoTask()
        {
            try
            {
                IVolume machineVolume = DiskManagementUtility.FindMatchingVolumeIn(this.Target, this.Machine);
                if (machineVolume == null)
                {
                    throw new TelriRoException("Unable to find target volume in the platform model.");
                } // end if

                // Same test as string.IsNullOrEmpty: an empty original means that there is nothing
                // to remove.
                if ((this.originalMountPoint != null) && (this.originalMountPoint != string.Empty))
                {
                    try
                    {
                        machineVolume.RemoveMountPoint(this.originalMountPoint);
                    } // end try
                    catch (CannotRemoveMountPointFromVolumeNotFoundException)
                    {
                    } // end catch
                } // end if

                if ((this.updatedMountPoint != null) && (this.updatedMountPoint != string.Empty))
                {
                    machineVolume.AddMountPoint(this.updatedMountPoint);
                } // end if
            } // end try
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new UnexpectedExceptionCaughtException(
                    "Changing a volume mount point.", exception);
            } // end catch
        } // end DoTask

        /// <summary>
        /// Reverses the change on the real machine model that DoTask changed.
        /// </summary>
        internal override void UndoTask()
        {
            try
            {
                IVolume machineVolume = DiskManagementUtility.FindMatchingVolumeIn(
                    this.Target, this.Machine);

                // The updated mount point is removed first and the original is added back, in the
                // reverse order of DoTask.
                if (string.IsNullOrEmpty(this.updatedMountPoint) == false)
                {
                    try
                    {
                        machineVolume.RemoveMountPoint(this.updatedMountPoint);
                    } // end try
                    catch (CannotRemoveMountPointFromVolumeNotFoundException)
                    {
                    } // end catch
                } // end if

                if (string.IsNullOrEmpty(this.originalMountPoint) == false)
                {
                    machineVolume.AddMountPoint(this.originalMountPoint);
                } // end if
            } // end try
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new UnexpectedExceptionCaughtException(
                    "Undoing a volume mount point change.", exception);
            } // end catch
        } // end UndoTask

        /// <summary>
        /// Does nothing for this task.
        /// </summary>
        internal override void CancelTask()
        {
        } // end CancelTask

        /// <summary>
        /// Does nothing for this task.
        /// </summary>
        internal override void ConfirmTask()
        {
        } // end ConfirmTask

        /// <summary>
        /// Builds a one-line summary of the volume's NT device name and both mount points, checking
        /// the volume, its device and the name in turn so that no null is dereferenced.
        /// </summary>
        internal override string CurrentConfiguration()
        {
            try
            {
                StringBuilder displayString = new StringBuilder();
                displayString.Append("Target volume : ");
                if (this.Target == null)
                {
                    displayString.Append("(NULL)");
                }
                else if (this.Target.NTDevice == null)
                {
                    displayString.Append("NT device is (NULL)");
                }
                else if (string.IsNullOrEmpty(this.Target.NTDevice.Name) == true)
                {
                    displayString.Append("NT device name is null or empty");
                }
                else
                {
                    displayString.Append(this.Target.NTDevice.Name);
                } // end else

                displayString.Append("  Original mount point : ");
                // Null and empty mount points are shown with the same text, because both mean that
                // this half of the change is skipped.
                if (string.IsNullOrEmpty(this.originalMountPoint))
                {
                    displayString.Append("null or empty");
                }
                else
                {
                    displayString.Append(this.OriginalMountPoint);
                } // end else

                displayString.Append("  New mount point : ");
                if (string.IsNullOrEmpty(this.updatedMountPoint))
                {
                    displayString.Append("null or empty");
                }
                else
                {
                    displayString.Append(this.UpdatedMountPoint);
                } // end else

                return displayString.ToString();
            } // end try
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new UnexpectedExceptionCaughtException(
                    "Retrieving current configuration for task.", exception);
            } // end catch
        } // end CurrentConfiguration

        #endregion Methods
    } // end class
} // end namespace
