using System;

using MelneRa.TelriRo.Common.Exceptions;

using MelneRa.TelriRo.RecoveryApp.PlatformModel;

namespace MelneRa.TelriRo.RecoveryApp.Tasks
{
    /// <summary>
    /// General restore task that creates a new boot manager in a supplied BCD store.
    /// </summary>
    public class TaskCreateNewBCDBootManager : TaskBase
    {
        #region Private Members

        /// <summary>
        /// The target BCD store.
        /// </summary>
        private IBCDStore target;

        /// <summary>
        /// The target BCD store as a function.
        /// </summary>
        /// <remarks>
        /// This function is intended to be used at run-time to return the target BCD 
        /// store - i.e., the value is always the current value and prior to running the
        /// task the value is 'pull' and not 'push', as in a general set accessor.
        /// </remarks>
        private Func<IBCDStore> targetFunc;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="volumeToRestore">
        /// The volume to restore.
        /// </param>
        /// <param name="target">
        /// The BCD store to create a parition in.
        /// </param>
        public TaskCreateNewBCDBootManager(IImageVolume volumeToRestore, IBCDStore target, IMachine machine)
            : base(volumeToRestore, machine)
        {
            // The stored store is read back through targetFunc so that Target behaves the same
            // whichever constructor built the task.
            this.target = target;
            // The lambda captures this, so it returns the field's value at call time rather than
            // the value passed in here.
            this.targetFunc = new Func<IBCDStore>(() => { return this.target; });
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="volumeToRestore">
        /// The volume to restore.
        /// </param>
        /// <param name="targetFunc">
        /// The function to retrieve the target partition.
        /// </param>
        internal TaskCreateNewBCDBootManager(IImageVolume volumeToRestore, Func<IBCDStore> targetFunc, IMachine machine, IMachine scratchPad)
            : base(volumeToRestore, machine, scratchPad)
        {
            // With this constructor the store is only known when targetFunc runs, so the field
            // stays null until then.
            this.target = null;
            this.targetFunc = targetFunc;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Return the BCD store as specied by the task constructor.
        /// </summary>
        public IBCDStore Target
        {
            get
            {
                // Evaluated on every read, so a store supplied by an earlier step is picked up
                // only once that step has produced it.
                return targetFunc();
            }
        }

        #endregion

        #region Overriden Methods

        /// <summary>
        /// Check to determine if the task can be undertaken at all.
        /// </summary>
        /// <returns>
        /// True if the task can be undertaken, else false.
        /// </returns>
        /// <remarks>
        /// Implementation creates a copy of the machine model for this task in the scratch pad - but that is
        /// only of crucial importance if this task is going to be used in a restore plan.
        /// </remarks>
        internal override bool CheckAllowed()
        {
            try
            {
                // The scratch pad is cloned once and then reused, so later trial steps see the
                // changes earlier steps made to it.
                if (ScratchPad == null)
                {
                    ScratchPad = Machine.Clone();                
                }

                // No other condition is checked, so once the scratch pad exists this task is
                // always allowed.
                bool value = true;

                return value;
            }
            catch (TelriRoException) { throw; }
            catch (Exception exception)
            {
                // Exceptions of the application's own type pass through unchanged; any other
                // exception is wrapped so callers only have to handle one family.
                throw new UnexpectedExceptionCaughtException("Checking if creating a new BCD boot manager is allowed.", exception);
            }
        }

        /// <summary>
        /// Check to determine if the task requires concurrence to undertake at all.
        /// </summary>
        /// <returns>
        /// True if the task can be undertaken, else false that it should go ahead.
        /// </returns>
        internal override bool CheckNeedsConfirmation()
        {
            // A single child waiting for confirmation is enough to make the whole task wait.
            foreach (ITask task in GetChildren())
            {
                if (task.CurrentState == TaskState.NeedsConfirmation)
                {
                    return true;
                }
            }

            // With no child waiting, the task's own flag decides.
            return NeedsConfirmation;
        }

        /// <summary>
        /// Undertake the task itself.
        /// </summary>
        internal override void DoTask()
        {
            // see explanation in method XML documentation.
        }

        /// <summary>
        /// Undo a previously undertaken run.
        /// </summary>
        internal override void UndoTask()
        {
            // see explanation in method XML documentation.
        }

        /// <summary>
        /// Require that a task that has been undertaken and completed is returned
        /// to the Prepared state - i.e. canceled and is not in the process of
        /// being undertaken.
        /// </summary>
        /// <remarks>
        /// This method does not physically do anything for the task - and as this
        /// task cannot be undertaken at this time, this does nothing.
        /// </remarks>
        internal override void CancelTask()
        {
            // see explanation in method XML documentation.
        }

        /// <summary>
        /// Retrieve the current user selected options and set as configured through
        /// this object (UI) or other means.
        /// </summary>
        /// <remarks>
        /// As this object doesn't have any user options, this method doesn't do anything.
        /// </remarks>
        internal override void ConfirmTask()
        {
            // see explanation in method XML documentation.
        }

        /// <summary>
        /// Placeholder to identify the current configuration of the task.
        /// </summary>
        /// <returns>
        /// String description of current settings and configuration - or empty string.
        /// </returns>
        internal override string CurrentConfiguration()
        {
            // This task keeps no settings of its own, so there is nothing to report.
            return string.Empty;
        }

        #endregion

    }
}
