using System;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;

namespace MelneRa.TelriRo.RecoveryApp.Tasks
{
    /// <summary>
    /// Cleans a disk.
    /// </summary>
    public class TaskCleanDisk : TaskBase
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="volumeToRestore">
        /// The image volume to restore.
        /// </param>
        /// <param name="machine">
        /// The machine upon which this task is to apply.
        /// </param>
        public TaskCleanDisk(IImageVolume volumeToRestore, IMachine machine)
            : base(volumeToRestore, machine)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="volumeToRestore">
        /// The image volume to restore.
        /// </param>
        /// <param name="machine">
        /// The machine upon which this task is to apply.
        /// </param>
        /// <param name="scratchPad">
        /// The machine to restore to.
        /// </param>
        internal TaskCleanDisk(IImageVolume volumeToRestore, IMachine machine, IMachine scratchPad)
            : base(volumeToRestore, machine, scratchPad)
        {
        }

        #region TaskBase Members

        /// <summary>
        /// Checks if cleaning the disk is allowed on the target machine.
        /// </summary>
        /// <returns>True if cleaning the disk is allowed on the target machine, false otherwise.</returns>
        internal override bool CheckAllowed()
        {
            try
            {
                // Make sure there is a valid machine to start off with.
                if (ScratchPad == null)
                {
                    // Without a scratch pad, the task works on a clone of the machine instead;
                    // this needs Machine to be set.
                    ScratchPad = Machine.Clone();
                }
                
                // Assume the disk can be cleaned.
                bool allowed = true;

                // Return whether or not this task is allowed or not, given the current configuration.
                return allowed;
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception e)
            {
                string message = "Checking if cleaning the disk is allowed.";
                throw new UnexpectedExceptionCaughtException(message, e);
            }
        }

        /// <summary>
        /// Checks if cleaning the disk needs confirmation.
        /// </summary>
        /// <returns>True if cleaning the disk needs confirmation, false otherwise.</returns>
        internal override bool CheckNeedsConfirmation()
        {
            // If any of the subtasks need confirmation say so.
            foreach (ITask childTask in GetChildren())
            {
                if (childTask.CurrentState == TaskState.NeedsConfirmation)
                {
                    return true;
                }
            }

            // return whether or not the task needs confirmation.
            return NeedsConfirmation;
        }

        /// <summary>
        /// Does this task.
        /// </summary>
        internal override void DoTask()
        {
        }

        /// <summary>
        /// Undoes this task.
        /// </summary>
        internal override void UndoTask()
        {
        }

        /// <summary>
        /// Cancel task.
        /// </summary>
        internal override void CancelTask()
        {
        }

        /// <summary>
        /// Confirms this task in the current configuration.
        /// </summary>
        internal override void ConfirmTask()
        {
        }

        /// <summary>
        /// Returns a string representing the configuration surronding this task.
        /// </summary>
        /// <returns>A string representing the configuration surronding this task.</returns>
        internal override string CurrentConfiguration()
        {
            // There is no configuration to report, so the log line shows an empty value.
            return string.Empty;
        }

        #endregion
    }

}
