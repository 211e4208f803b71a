/*
 * Removes one BCD application from a BCD store and from its volume in a platform model, as a task
 * that can be checked, carried out and undone. The store, application and volume come from
 * functions that are only called when the task runs, not when it is built. CheckAllowed clones the
 * machine into a scratch pad if there is none, finds matching copies of the three targets there
 * and rehearses the removal on those copies. DoTask repeats the removal on the real machine model
 * and records the application it removed, and UndoTask adds that recorded application back to the
 * store and the volume.
 */
using System;
using System.Text;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;

namespace MelneRa.TelriRo.RecoveryApp.Tasks
{
    /// <summary>
    /// Task that removes a BCD application from a store and a volume, with checks, undo and a text
    /// summary.
    /// </summary>
    public class TaskRemoveBCDApplication : TaskBase
    {
        #region Member Fields

        /// <summary>
        /// Deferred sources for the targets; they are read through the properties each time rather
        /// than once at construction.
        /// </summary>
        private Func<IBCDApplication> targetApplicationFunc;
        private Func<IBCDStore> targetBCDStoreFunc;
        private Func<IVolume> targetVolumeFunc;

        /// <summary>
        /// Resolved targets; set by CheckAllowed, and targetApplication is replaced by DoTask with
        /// the machine's own instance for UndoTask to re-add.
        /// </summary>
        private IBCDApplication targetApplication;
        private IBCDStore targetBCDStore;
        private IVolume targetVolume;

        #endregion Member Fields

        #region Constructors

        /// <summary>
        /// The objects passed in are wrapped in functions that always return them, so both
        /// constructors leave the task in the same shape.
        /// </summary>
        public TaskRemoveBCDApplication(IImageVolume volumeToRestore, IBCDApplication targetApplication,
            IBCDStore targetBCDStore, IVolume targetVolume, IMachine machine)
            : base(volumeToRestore, machine)
        {
            this.targetApplicationFunc = () => {return targetApplication;};
            this.targetBCDStoreFunc = () => { return targetBCDStore; };
            this.targetVolumeFunc = () => { return targetVolume; };
            this.targetApplication = null;
            this.targetBCDStore = null;
            this.targetVolume = null;
        } // end constructor

        /// <summary>
        /// Takes the targets as functions so they can be produced at run time, plus an optional
        /// scratch pad to check against.
        /// </summary>
        internal TaskRemoveBCDApplication(IImageVolume volumeToRestore, Func<IBCDApplication> targetApplicationFunc,
            Func<IBCDStore> targetBCDStoreFunc, Func<IVolume> targetVolumeFunc, IMachine machine, IMachine scratchPad)
            : base(volumeToRestore, machine, scratchPad)
        {
            this.targetApplicationFunc = targetApplicationFunc;
            this.targetBCDStoreFunc = targetBCDStoreFunc;
            this.targetVolumeFunc = targetVolumeFunc;
            this.targetApplication = null;
            this.targetBCDStore = null;
            this.targetVolume = null;
        } // end constructor

        #endregion Constructors

        #region Properties

        public IBCDApplication ApplicationToRemove
        {
            get { return this.targetApplicationFunc(); }
        } // end ApplicationToRemove

        public IBCDStore BCDStore
        {
            get { return this.targetBCDStoreFunc(); }
        } // end BCDStore

        public IVolume Volume
        {
            get { return this.targetVolumeFunc(); }
        } // end Volume

        #endregion Properties

        #region Methods

        /// <summary>
        /// Returns false without rehearsing when a target is missing or when a boot manager would
        /// be removed without Force; otherwise it rehearses the removal on the scratch pad and
        /// returns true.
        /// </summary>
        internal override bool CheckAllowed()
        {
            try
            {
                this.targetBCDStore = this.BCDStore;
                this.targetApplication = this.ApplicationToRemove;
                this.targetVolume = this.Volume;
                // A null from any target function is reported as a failure of an earlier step
                // rather than thrown.
                if ((this.BCDStore == null) || (this.ApplicationToRemove == null) || (this.Volume == null))
                {
                    this.AddReasonNotAllowed(ReasonNotAllowed.PriorTaskStepFailure);
                    return false;
                }

                // The scratch pad is cloned from the machine only once, so the checks and
                // rehearsals never change the real model.
                if (this.ScratchPad == null)
                {
                    this.ScratchPad = this.Machine.Clone();
                }

                IBCDStore checkStore = DiskManagementUtility.FindMatchingBCDStoreIn(this.BCDStore, this.ScratchPad);
                IBCDApplication checkApplication =
                    DiskManagementUtility.FindMatchingBCDApplicationIn(this.ApplicationToRemove, this.ScratchPad);
                IVolume checkVolume = DiskManagementUtility.FindMatchingVolumeIn(this.Volume, this.ScratchPad);

                // The concrete type is needed to read ApplicationType; a match of any other type
                // gives null here and is reported as not found.
                BCDApplication tempApp = checkApplication as BCDApplication;

                if (checkStore == null)
                {
                    throw new TelriRoException("Unable to find target BCDStore in task workspace.");
                }

                if (tempApp == null)
                {
                    throw new TelriRoException(
                        "Unable to find BCD application to remove in task workspace.");
                }

                if (checkVolume == null)
                {
                    throw new TelriRoException(
                        "Unable to find volume for BCD application to remove in task workspace.");
                }

                bool allowed = true;
                // Without Force, a boot manager cannot be removed; with Force set, it is removed
                // like any other application.
                if (this.Force == false &&
                    tempApp.ApplicationType == BCDApplicationType.BootManager)
                {
                    this.AddReasonNotAllowed(ReasonNotAllowed.CannotRemoveExistingBootManager);
                    allowed = false;
                } // end if

                if (allowed == true)
                {
                    // The removal is rehearsed only when allowed, so the scratch pad shows the
                    // state the machine will be in after DoTask.
                    checkVolume.RemoveBCDApplication(tempApp);
                    checkStore.RemoveApplication(tempApp);
                } // end if

                return allowed;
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
                    "Checking if removing a BCD application is allowed.", exception);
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
        /// Finds the store, volume and application in the real machine model, throwing if any of
        /// them is missing, then removes the application from the store and then from the volume.
        /// </summary>
        internal override void DoTask()
        {
            try
            {
                IBCDStore planStore = DiskManagementUtility.FindMatchingBCDStoreIn(this.BCDStore, this.Machine);
                if (planStore == null)
                {
                    throw new TelriRoException("Unable to find target BCD store in the platform model.");
                }

                IVolume planVolume = DiskManagementUtility.FindMatchingVolumeIn(this.Volume, this.Machine);
                if (planVolume == null)
                {
                    throw new TelriRoException(
                        "Unable to find target volume in the platform model.");
                }

                IBCDApplication planApp = DiskManagementUtility.FindMatchingBCDApplicationIn(this.ApplicationToRemove,
                    this.Machine);
                if (planApp == null)
                {
                    throw new TelriRoException(
                        "Unable to find target BCD application in the platform model.");
                }

                // The machine's instance is kept so UndoTask adds back exactly the object that was
                // removed.
                this.targetApplication = planApp;
                planStore.RemoveApplication(planApp);
                planVolume.RemoveBCDApplication(planApp);
            } // end try
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new UnexpectedExceptionCaughtException("Removing a BCD application.", exception);
            } // end catch
        } // end DoTask

        /// <summary>
        /// Reverses DoTask in the same order, store first, then volume, using the application that
        /// DoTask recorded.
        /// </summary>
        internal override void UndoTask()
        {
            try
            {
                IBCDStore planStore = DiskManagementUtility.FindMatchingBCDStoreIn(this.BCDStore, this.Machine);
                IVolume planVolume = DiskManagementUtility.FindMatchingVolumeIn(this.Volume, this.Machine);
                IBCDApplication planApp = this.targetApplication;
                planStore.AddApplication(planApp);
                planVolume.AddBCDApplication(planApp);
            } // end try
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new UnexpectedExceptionCaughtException(
                    "Undoing the removal of a BCD application.", exception);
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
        /// Builds a one-line summary of the volume to restore and the application to remove, with a
        /// placeholder text for each missing value.
        /// </summary>
        internal override string CurrentConfiguration()
        {
            try
            {
                StringBuilder displayString = new StringBuilder();
                displayString.Append("Volume to restore : ");
                if (this.VolumeToRestore == null)
                {
                    displayString.Append("(NULL)");
                }
                else if (string.IsNullOrEmpty(this.VolumeToRestore.DriveLetter) == true)
                {
                    displayString.Append("drive letter is null or empty");
                }
                else
                {
                    displayString.Append(this.VolumeToRestore.DriveLetter);
                }

                displayString.Append("  Application to remove : ");
                // An application that is not an IBCDObject is shown as (NULL), the same as a
                // missing one.
                IBCDObject tempObject = this.ApplicationToRemove as IBCDObject;
                if (tempObject == null)
                {
                    displayString.Append("(NULL)");
                }
                else
                {
                    displayString.Append(tempObject.Id.ToString("B"));
                }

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
