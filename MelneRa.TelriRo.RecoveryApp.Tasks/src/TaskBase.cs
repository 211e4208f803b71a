using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using MelneRa.TelriRo.Common;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;
using MelneRa.Logger;

namespace MelneRa.TelriRo.RecoveryApp.Tasks
{
    /// <summary>
    /// A base class for recovery app tasks.
    /// </summary>
    public abstract class TaskBase : ITask
    {
        /// <summary>
        /// The current task state.
        /// </summary>
        private TaskState currentState;

        /// <summary>
        /// The list of subtasks for this task.
        /// </summary>
        private List<ITask> subtasks;

        /// <summary>
        /// The list of reasons a task that are not allowed.
        /// </summary>
        private List<ReasonNotAllowed> reasonsNotAllowed;

        /// <summary>
        /// The list of reasons for a task to need confirmation.
        /// </summary>
        private List<ReasonNeedsConfirmation> reasonsNeedsConfirmation;

        /// <summary>
        /// The list of reasons for a task to commit failure.
        /// </summary>
        private List<ReasonCommitFailed> reasonsCommitFailed;

        /// <summary>
        /// The machine to which this task applies.
        /// </summary>
        private IMachine machine;

        /// <summary>
        /// A machine to which the backup is to be restored.
        /// </summary>
        private IMachine scratchPad;

        /// <summary>
        /// The image volume to which this task applies.
        /// </summary>
        private IImageVolume volumeToRestore;

        /// <summary>
        /// Specifies if this task is forced to continue.
        /// </summary>
        private bool force;

        /// <summary>
        /// The logger to use when logging task information.
        /// </summary>
        /// <remarks>
        /// Is initialized in the constructors.
        /// </remarks>
        private VLLogger logger;

        #region Abstract methods

        /// <summary>
        /// Checks if this task is allowed in the current configuration.
        /// </summary>
        /// <returns>True if the task is allowed, false otherwise.</returns>
        internal abstract bool CheckAllowed();

        /// <summary>
        /// Checks if this task needs confirmation in the current configuration.
        /// </summary>
        /// <returns>True if the task needs confirmation, false otherwise.</returns>
        internal abstract bool CheckNeedsConfirmation();

        /// <summary>
        /// Does the work of this task.
        /// </summary>
        internal abstract void DoTask();

        /// <summary>
        /// Undoes the work of this task.
        /// </summary>
        internal abstract void UndoTask();

        /// <summary>
        /// Cancels this task.
        /// </summary>
        internal abstract void CancelTask();

        /// <summary>
        /// Confirms this task.
        /// </summary>
        internal abstract void ConfirmTask();

        /// <summary>
        /// Returns a string representing the configuration surrounding this task.
        /// </summary>
        /// <returns>A string representing the configuration surrounding this task.</returns>
        internal abstract string CurrentConfiguration();

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="volumeToRestore">
        /// The image volume to restore.
        /// </param>
        /// <param name="machine">
        /// The machine upon which this task applies.
        /// </param>
        internal TaskBase(IImageVolume volumeToRestore, IMachine machine)
        {
            // Every task starts in NotTried, the only state from which Try is accepted, so a new
            // task must be tried before it can be done, confirmed or cancelled.
            currentState = TaskState.NotTried;

            // The reason lists start empty and are never cleared, so reasons gathered by one call
            // to Try stay in place and keep the task blocked or awaiting confirmation.
            subtasks = new List<ITask>();
            reasonsNotAllowed = new List<ReasonNotAllowed>();
            reasonsNeedsConfirmation = new List<ReasonNeedsConfirmation>();
            reasonsCommitFailed = new List<ReasonCommitFailed>();

            // The volume may be null; the check in Do for an already restored volume is skipped
            // when it is.
            this.volumeToRestore = volumeToRestore;
            this.machine = machine;

            // With no scratch pad given, it stays null until a subclass fills it in, as
            // TaskCleanDisk does by cloning the machine.
            scratchPad = null;
            force = false;

            // The logger is a Singleton.
            logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="volumeToRestore">
        /// The image volume to restore.
        /// </param>
        /// <param name="machine">
        /// The machine upon which this task applies.
        /// </param>
        /// <param name="scratchPad">
        /// The machine to restore to. 
        /// </param>
        internal TaskBase(IImageVolume volumeToRestore, IMachine machine, IMachine scratchPad)
        {
            // This overload sets the same starting state as the two-argument one and also takes
            // the scratch pad the caller supplies.
            currentState = TaskState.NotTried;

            subtasks = new List<ITask>();
            reasonsNotAllowed = new List<ReasonNotAllowed>();
            reasonsNeedsConfirmation = new List<ReasonNeedsConfirmation>();
            reasonsCommitFailed = new List<ReasonCommitFailed>();

            this.volumeToRestore = volumeToRestore;
            this.machine = machine;
            // The scratch pad may still be null here; subclasses that depend on it have to handle
            // that case.
            this.scratchPad = scratchPad;

            force = false;

            // The logger is a Singleton.
            logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
        }

        #region Properties

        /// <summary>
        /// Property encapsulating the current task state.
        /// </summary>
        public TaskState CurrentState
        {
            get
            {
                return currentState;
            }
            internal set
            {
                // Callers outside the assembly can only read the state; it changes through Try,
                // Do, Undo, Cancel, Confirm and Commit, or through a subclass.
                currentState = value;
            }
        }

        /// <summary>
        /// Property encapsulating the volume to restore.
        /// </summary>
        public IImageVolume VolumeToRestore
        {
            get
            {
                return volumeToRestore;
            }
        }

        /// <summary>
        /// Property encapsulating the machine being restored.
        /// </summary>
        public IMachine Machine
        {
            get
            {
                return machine;
            }
            set
            {
                // Replacing the machine does not reset the scratch pad, so a clone made earlier
                // from the old machine stays in use.
                machine = value;
            }
        }
        
        /// <summary>
        /// Property encapsulating the machine to restore to.
        /// </summary>
        internal IMachine ScratchPad
        {
            get
            {
                return scratchPad;
            }
            set
            {
                scratchPad = value;
            }
        }

        /// <summary>
        /// Property encapsulating whether this task if forced to continue.
        /// </summary>
        internal bool Force
        {
            get
            {
                return force;
            }
            set
            {
                force = value;
            }
        }
      
        /// <summary>
        /// Property indicating if this task is allowed in the current configuration, taking into account
        /// any subtasks.
        /// </summary>
        internal bool IsAllowed
        {
            get
            {
                // Only the reasons recorded so far are counted, so this reports true until Try or
                // TrySubtasks has added a reason.
                try
                {
                    // Assume the task is allowed.
                    bool isTaskAllowed = true;

                    // If there are any reasons the task is not allowed, return false.
                    if (reasonsNotAllowed.Count > 0)
                    {
                        // A single reason of any kind, SubtaskNotAllowed included, is enough to
                        // block the task.
                        isTaskAllowed = false;
                    }

                    // Return if this task is allowed or not.
                    return isTaskAllowed;
                }
                catch (TelriRoException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    string message = "Returning the is allowed state from a task.";
                    throw new UnexpectedExceptionCaughtException(message, e);
                }
            }
        }

        /// <summary>
        /// Property indicating if this task needs confirmation in the current configuration, taking into
        /// account any subtasks.
        /// </summary>
        internal bool NeedsConfirmation
        {
            get
            {
                try
                {
                    // Assume the task doesn't need confirmation.
                    bool taskNeedsConfirmation = false;

                    // If there are any reasons the task needs confirmation, return true.
                    if (reasonsNeedsConfirmation.Count > 0)
                    {
                        // SubtaskNeedsConfirmation, which TrySubtasks adds, counts here just like
                        // a reason from this task itself.
                        taskNeedsConfirmation = true;
                    }

                    // Return if this task needs confirmation or not.
                    return taskNeedsConfirmation;
                }
                catch (TelriRoException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    string message = "Returning the needs confirmation state from a task.";
                    throw new UnexpectedExceptionCaughtException(message, e);
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the reasons this task is not allowed.
        /// </summary>
        /// <returns>
        /// The list of reasons this task is not allowed.
        /// </returns>
        public ReasonNotAllowed[] GetReasonsNotAllowed()
        {
            // The reasons are copied into a new array so callers cannot change the task's own
            // list.
            try
            {
                // Get the array of reasons from the list.
                ReasonNotAllowed[] reasons = new ReasonNotAllowed[reasonsNotAllowed.Count];
                reasonsNotAllowed.CopyTo(reasons);

                // Return the new array of reasons.
                return reasons;
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception e)
            {
                string message = "Returning reasons a task is not allowed.";
                throw new UnexpectedExceptionCaughtException(message, e);
            }
        }

        /// <summary>
        /// Returns the reasons this task needs confirmation.
        /// </summary>
        /// <returns>
        /// The list of reasons this task needs confirmation.
        /// </returns>
        public ReasonNeedsConfirmation[] GetReasonsNeedsConfirmation()
        {
            try
            {
                // Get the array of reasons from the list.
                ReasonNeedsConfirmation[] reasons = new ReasonNeedsConfirmation[reasonsNeedsConfirmation.Count];
                reasonsNeedsConfirmation.CopyTo(reasons);

                // Return the new array of reasons.
                return reasons;
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception e)
            {
                string message = "Returning reasons a task needs confirmation.";
                throw new UnexpectedExceptionCaughtException(message, e);
            }
        }

        /// <summary>
        /// Returns the reasons a task commit failed.
        /// </summary>
        /// <returns>
        /// The list of reasons this task failed to commit.
        /// </returns>
        public ReasonCommitFailed[] GetReasonsCommitFailed()
        {
            try
            {
                // Get the array of reasons from the list.
                ReasonCommitFailed[] reasons = new ReasonCommitFailed[reasonsCommitFailed.Count];
                // Commit adds entries to this list when it fails; a second failed commit can add
                // another entry after earlier ones.
                reasonsCommitFailed.CopyTo(reasons);

                // Return the new array of reasons.
                return reasons;
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception e)
            {
                string message = "Returning reasons a task commit failed.";
                throw new UnexpectedExceptionCaughtException(message, e);
            }
        }

        /// <summary>
        /// Adds a reason this task is not allowed.
        /// </summary>
        /// <param name="reason">
        /// The reason this task is not allowed.
        /// </param>
        internal void AddReasonNotAllowed(ReasonNotAllowed reason)
        {
            try
            {
                // Add the reason if it is not already there.
                if (!reasonsNotAllowed.Contains(reason))
                {
                    reasonsNotAllowed.Add(reason);
                }
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception e)
            {
                string message = "Adding a reason not allowed to a task.";
                throw new UnexpectedExceptionCaughtException(message, e);
            }
        }

        /// <summary>
        /// Adds a reason this task needs confirmation.
        /// </summary>
        /// <param name="reason">
        /// The reason this task needs confirmation.
        /// </param>
        internal void AddReasonNeedsConfirmation(ReasonNeedsConfirmation reason)
        {
            try
            {
                // Add the reason if it is not already there.
                if (!reasonsNeedsConfirmation.Contains(reason))
                {
                    reasonsNeedsConfirmation.Add(reason);
                }
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception e)
            {
                string message = "Adding a reason needs confirmation to a task.";
                throw new UnexpectedExceptionCaughtException(message, e);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Try the task as currently configured.
        /// </summary>
        /// <returns>
        /// The state of the task after trying.
        /// </returns>
        public TaskState Try()
        {
            // Make sure this task can be tried in its current state.
            if (CurrentState != TaskState.NotTried)
            {
                // Try runs only once per task; once it has left NotTried it cannot be tried again,
                // even after a Cancel.
                throw new CannotCallMethodFromCurrentTaskStateException("Try", CurrentState);
            }

            try
            {
                logger.LogInfoMessage(string.Empty);
                logger.LogInfoMessage("Trying task " + GetType().Name);
                logger.LogInfoMessage("Current configuration : " + CurrentConfiguration());

                // Try the task.
                if (CheckAllowed() == false)
                {
                    logger.LogInfoMessage("Task " + GetType().Name + " not allowed.");
                    foreach (var reasonNotAllowed in reasonsNotAllowed)
                    {
                        // The placeholder None and the SubtaskNotAllowed marker are left out of
                        // the log because the subtask logs its own reasons.
                        if (reasonNotAllowed != ReasonNotAllowed.None && reasonNotAllowed != ReasonNotAllowed.SubtaskNotAllowed)
                        {
                            logger.LogInfoMessage("Reason not allowed : " + reasonNotAllowed.ToString());
                        }
                    }

                    CurrentState = TaskState.NotAllowed;
                }
                else if (CheckNeedsConfirmation())
                {
                    logger.LogInfoMessage("Task " + GetType() + " needs confirmation.");
                    foreach (var reasonNeedsConfirmation in reasonsNeedsConfirmation)
                    {
                        // SubtaskNeedsConfirmation is left out of the log for the same reason;
                        // each subtask logs its own reasons.
                        if (reasonNeedsConfirmation != ReasonNeedsConfirmation.None && reasonNeedsConfirmation != ReasonNeedsConfirmation.SubtaskNeedsConfirmation)
                        {
                            logger.LogInfoMessage("Reason needs confirmation : " + reasonNeedsConfirmation.ToString());
                        }
                    }

                    CurrentState = TaskState.NeedsConfirmation;
                }
                else
                {
                    logger.LogInfoMessage("Task " + GetType() + " is ready.");
                    CurrentState = TaskState.Ready;
                }
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception e)
            {
                string message = "Failed to try a recovery app task.";
                throw new TelriRoException(message, e);
            }

            // Return the task state.
            return CurrentState;
        }

        /// <summary>
        /// Do the task the current task is in.
        /// </summary>
        /// <returns>
        /// The state of the task after doing.
        /// </returns>
        public TaskState Do()
        {
            // Make sure this task can be done in its current state.
            if (CurrentState != TaskState.Ready && CurrentState != TaskState.Undone)
            {
                // Do is also accepted from Undone, so a task that was undone can be done again.
                throw new CannotCallMethodFromCurrentTaskStateException("Do", CurrentState);
            }
            // A volume that has already been restored may not be restored again; only
            // TaskRemoveVolume may still run against it. The check compares type names, so a
            // subclass of TaskRemoveVolume is still refused.
            if ((volumeToRestore != null)
                && volumeToRestore.WasRestored
                && (GetType().FullName != typeof(TaskRemoveVolume).FullName))
            {
                throw new ImageVolumeWasAlreadyRestoredException(volumeToRestore);
            }
            
            try
            {
                logger.LogInfoMessage(string.Empty);
                logger.LogInfoMessage("Doing task " + GetType().Name);
                logger.LogInfoMessage("Current configuration : " + CurrentConfiguration());

                // Do the task.
                DoSubtasks();
                // If a subtask or DoTask throws, the state stays Ready or Undone. Subtasks done
                // before a subtask error remain Done; if DoTask throws, the subtasks are undone.
                try
                {
                    DoTask();
                }
                catch
                {
                    UndoSubtasks();
                    throw;
                }
                logger.LogInfoMessage("Task " + GetType() + " is done.");

                CurrentState = TaskState.Done;
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception e)
            {
                string message = "Doing a task.";
                throw new UnexpectedExceptionCaughtException(message, e);
            }

            // Return the task state.
            return CurrentState;
        }

        /// <summary>
        /// Undo the task the current task is in.
        /// </summary>
        /// <returns>
        /// The state of the task after undoing.
        /// </returns>
        public TaskState Undo()
        {
            // Make sure this task can be undone in its current state.
            if (CurrentState != TaskState.Done)
            {
                throw new CannotCallMethodFromCurrentTaskStateException("Undo", CurrentState);
            }

            try
            {
                logger.LogInfoMessage("Undoing task " + GetType().Name);
                logger.LogInfoMessage("Current configuration : " + CurrentConfiguration());

                // Undo the task.
                UndoTask();
                UndoSubtasks();
                logger.LogInfoMessage("Task " + GetType() + " is undone.");

                CurrentState = TaskState.Undone;
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception e)
            {
                string message = "Undoing a task.";
                throw new UnexpectedExceptionCaughtException(message, e);
            }

            // Return the task state.
            return CurrentState;
        }

        /// <summary>
        /// Cancels a task that is in the needs confirmation state.  All children that are also in the
        /// needs confirmation state will also be cancelled.
        /// </summary>
        /// <returns>
        /// The state of the task after cancelling.
        /// </returns>
        public TaskState Cancel()
        {
            // Make sure this task can be cancelled in its current state.
            if (CurrentState != TaskState.NeedsConfirmation)
            {
                throw new CannotCallMethodFromCurrentTaskStateException("Cancel", CurrentState);
            }

            try
            {
                logger.LogInfoMessage("Cancelling task " + GetType().Name);
                logger.LogInfoMessage("Current configuration : " + CurrentConfiguration());

                // Cancel the children.
                foreach (ITask childTask in GetChildren())
                {
                    // Only children still awaiting confirmation are cancelled; calling Cancel on a
                    // child in another state would throw.
                    if (childTask.CurrentState == TaskState.NeedsConfirmation)
                    {
                        childTask.Cancel();
                    }
                }
                logger.LogInfoMessage("Subtasks for task " + GetType().Name + " are cancelled.");

                // Cancel the task.
                CancelTask();
                logger.LogInfoMessage("Task " + GetType().Name + " is cancelled.");

                // Set the task state.
                CurrentState = TaskState.Cancelled;
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception e)
            {
                string message = "Failed to cancel a recovery app task.";
                throw new TelriRoException(message, e);
            }

            // Return the task state.
            return CurrentState;
        }

        /// <summary>
        /// Confirms a task that is in the needs confirmation state.  All children that are also in the
        /// needs confirmation state will also be confirmed.
        /// </summary>
        /// <returns>
        /// The state of the task after confirmation.
        /// </returns>
        public TaskState Confirm()
        {
            // Make sure this task can be confirmed in its current state.
            if (CurrentState != TaskState.NeedsConfirmation)
            {
                throw new CannotCallMethodFromCurrentTaskStateException("Confirm", CurrentState);
            }

            try
            {
                logger.LogInfoMessage("Confirming task " + GetType().Name);
                logger.LogInfoMessage("Current configuration : " + CurrentConfiguration());

                // Confirm the children.
                foreach (ITask childTask in GetChildren())
                {
                    // Children awaiting confirmation are confirmed first so that they are Ready,
                    // like this task, by the time Do runs them.
                    if (childTask.CurrentState == TaskState.NeedsConfirmation)
                    {
                        childTask.Confirm();
                    }
                }
                logger.LogInfoMessage("Subtasks for task " + GetType().Name + " are confirmed.");
                
                // Confirm the task.
                ConfirmTask();
                logger.LogInfoMessage("Task " + GetType().Name + " is confirmed.");

                // Set the task state.
                CurrentState = TaskState.Ready;
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception e)
            {
                string message = "Failed to confirm a recovery app task.";
                throw new TelriRoException(message, e);
            }

            // Return the task state.
            return CurrentState;
        }

        /// <summary>
        /// Commits the changes to the machine image a task is in for _this_ task as well as the tasks for all
        /// the subtasks.
        /// </summary>
        /// <param name="taskCommitter">
        /// A mechanism for carrying out commit changes to _this_ task as well as all the subtasks.
        /// </param>
        /// <returns>
        /// The state of the task after commit.
        /// </returns>
        public TaskState Commit(ITaskCommitter taskCommitter)
        {
            // Make sure this task in can be committed in its current state.
            if (currentState != TaskState.Done)
            {
                throw new CannotCallMethodFromCurrentTaskStateException("Commit", currentState);
            }

            try
            {
                logger.LogInfoMessage(string.Empty);
                logger.LogInfoMessage("Committing task " + GetType().Name);
                logger.LogInfoMessage("Current configuration : " + CurrentConfiguration());

                // Commit the task.
                CommitSubtasks(taskCommitter);
                CommitTask(taskCommitter);
                logger.LogInfoMessage("Task " + GetType() + " is committed.");

                // Set the task state.
                currentState = TaskState.Committed;
            }
            catch (COMException)
            {
                reasonsCommitFailed.Add(ReasonCommitFailed.COMError);
                currentState = TaskState.Failed;
                throw;
            }
            catch (Win32Exception)
            {
                reasonsCommitFailed.Add(ReasonCommitFailed.Win32Error);
                currentState = TaskState.Failed;
                throw;
            }
            catch (ImproperlyConfiguredTaskException)
            {
                reasonsCommitFailed.Add(ReasonCommitFailed.ImproperlyConfiguredTask);
                currentState = TaskState.Failed;
                throw;
            }
            catch (TelriRoException)
            {
                // A generic reason is added only when none has been recorded, so the more specific
                // reason from an earlier failure is kept.
                if (reasonsCommitFailed.Count <= 0)
                {
                    reasonsCommitFailed.Add(ReasonCommitFailed.GeneralVLError);
                }
                currentState = TaskState.Failed;
                throw;
            }
            catch (NotImplementedException ei)
            {
                // A commit step that is not implemented is reported with the NotImplemented reason
                // and then wrapped as an TelriRoException.
                reasonsCommitFailed.Add(ReasonCommitFailed.NotImplemented);
                currentState = TaskState.Failed;
                throw new TelriRoException("Task not implemented.", ei);
            }
            catch (Exception e)
            {
                // Any other error gets the generic system reason only if no reason is on record
                // yet, and the task is marked Failed.
                if (reasonsCommitFailed.Count <= 0)
                {
                    reasonsCommitFailed.Add(ReasonCommitFailed.GeneralSystemError);
                }
                currentState = TaskState.Failed;
                string message = "Committing a task.";
                throw new UnexpectedExceptionCaughtException(message, e);
            }

            // Return the task state.
            return currentState;
        }

        /// <summary>
        /// Getter for a clone of the immediate children of this task.
        /// </summary>
        /// <returns>
        /// The list of set of immediate children of this task.
        /// </returns>
        public ITask[] GetChildren()
        {
            try
            {
                // Get the array of tasks and return it.
                ITask[] tasks = new ITask[subtasks.Count];
                // The array is a snapshot, so the caller's loops are unaffected if the subtask
                // list changes while they run.
                subtasks.CopyTo(tasks);
                return tasks;
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception e)
            {
                string message = "Failed to fetch the immediate subtasks of a recovery app task.";
                throw new TelriRoException(message, e);
            }
        }

        /// <summary>
        /// Getter for a clone of the list of tasks not allowed for this task.
        /// </summary>
        /// <returns>
        /// A clone of the list of tasks not allowed for this task.
        /// </returns>
        /// <remarks>
        /// The list is populated recursively down the hierarchy of tasks.
        /// </remarks>
        public ITask[] GetTasksNotAllowed()
        {
            // The list of tasks.
            ITask[] tasks = null;

            try
            {
                // Create the new list of tasks.
                List<ITask> tasksLocal = new List<ITask>();

                // Add the the tasks not allowed from the subtasks.
                foreach (ITask subtask in subtasks)
                {
                    // Subtasks are walked depth-first and each parent is added after its children;
                    // for example, a parent with blocked children A and B gives [A, B, parent] if
                    // the parent is blocked too.
                    tasksLocal.AddRange(subtask.GetTasksNotAllowed());
                }

                // Add only if this task is not allowed.
                if (currentState == TaskState.NotAllowed)
                {
                    tasksLocal.Add(this);
                }

                // Get the array of tasks and return it.
                tasks = new ITask[tasksLocal.Count];
                tasksLocal.CopyTo(tasks);
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception e)
            {
                string message = "Failed to fetch list of tasks not allowed for a recovery app task.";
                throw new TelriRoException(message, e);
            }

            return tasks;
        }

        /// <summary>
        /// Getter for a clone of the list of tasks needing confirmation for this task.
        /// </summary>
        /// <returns>
        /// A clone of the list of tasks needing confirmation for this task.
        /// </returns>
        /// <remarks>
        /// The list is populated recursively down the hierarchy of tasks.
        /// </remarks>
        public ITask[] GetTasksNeedingConfirmation()
        {
            // The list of tasks.
            ITask[] tasks = null;

            try
            {
                // Create the new list of tasks.
                List<ITask> tasksLocal = new List<ITask>();

                // Add the the tasks needing confirmation from the subtasks.
                foreach (ITask subtask in subtasks)
                {
                    tasksLocal.AddRange(subtask.GetTasksNeedingConfirmation());
                }

                // Add only if this task needs confirmation.
                if (currentState == TaskState.NeedsConfirmation)
                {
                    tasksLocal.Add(this);
                }

                // Get the array of tasks and return it.
                tasks = new ITask[tasksLocal.Count];
                tasksLocal.CopyTo(tasks);
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception e)
            {
                string message = "Failed to fetch list of tasks needing confirmation for a recovery app task.";
                throw new TelriRoException(message, e);
            }

            return tasks;
        }

        /// <summary>
        /// Getter for a clone of the list of failed tasks for this task.
        /// </summary>
        /// <returns>
        /// A clone of the list of failed tasks for this task.
        /// </returns>
        /// <remarks>
        /// The list is populated recursively down the hierarchy of tasks.
        /// </remarks>
        public ITask[] GetFailedTasks()
        {
            // The list of failed tasks.
            ITask[] tasks = null;

            try
            {
                // Create the new list of failed tasks.
                List<ITask> tasksLocal = new List<ITask>();

                // Add the the failed sub tasks.
                foreach (ITask subtask in subtasks)
                {
                    tasksLocal.AddRange(subtask.GetFailedTasks());
                }

                // Add only if this task is failed.
                if (currentState == TaskState.Failed)
                {
                    tasksLocal.Add(this);
                }

                // Get the array of failed tasks and return it.
                tasks = new ITask[tasksLocal.Count];
                tasksLocal.CopyTo(tasks);
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception e)
            {
                string message = "Fetching failed tasks list.";
                throw new UnexpectedExceptionCaughtException(message, e);
            }

            return tasks;
        }

        /// <summary>
        /// Getter for a clone of the list of all tasks for this task.
        /// </summary>
        /// <returns>
        /// A clone of the list of all tasks for this task.
        /// </returns>
        /// <remarks>
        /// The list is populated recursively down the hierarchy of tasks.
        /// </remarks>
        public ITask[] GetAllTasks()
        {
            // The list of tasks.
            ITask[] tasks = null;

            try
            {
                // Create the new list of tasks.
                List<ITask> tasksLocal = new List<ITask>();

                // Add the the subtasks.
                foreach (ITask subtask in subtasks)
                {
                    tasksLocal.AddRange(subtask.GetAllTasks());
                }

                // Add this task.
                tasksLocal.Add(this);

                // Get the array of tasks and return it.
                tasks = new ITask[tasksLocal.Count];
                tasksLocal.CopyTo(tasks);
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception e)
            {
                string message = "Fetching all tasks list.";
                throw new UnexpectedExceptionCaughtException(message, e);
            }

            return tasks;
        }

        #endregion

        #region Methods for use by subclasses

        /// <summary>
        /// Adds a child task to this task.  This method should only be called by a subclass of TaskBase at construction time.
        /// </summary>
        /// <param name="subtask">
        /// The child task to add to this task.
        /// </param>
        internal void AddSubtask(ITask subtask)
        {
            try
            {
                // Subtasks are not checked for null or duplicates, so a task added twice is tried,
                // done and committed twice.
                subtasks.Add(subtask);
            }
            catch (Exception e)
            {
                string message = "Failed to add a subtask to recovery app task.";
                throw new TelriRoException(message, e);
            }
        }

        /// <summary>
        /// Tries every child even after one is not allowed, so that all blocked subtasks are
        /// recorded; the result is true only if none was blocked.
        /// </summary>
        internal bool TrySubtasks()
        {
            try
            {
                // Success is an and of the subtasks successes.
                bool success = true;

                // Try all the subtasks.
                logger.LogInfoMessage("Trying subtasks for task " + GetType().Name);
                foreach (ITask subtask in GetChildren())
                {
                    // A child that has already been tried throws here, because Try is only
                    // accepted from NotTried.
                    var taskState = subtask.Try();

                    // If the subtask is not allowed, mark this task as not allowed.
                    if (taskState == TaskState.NotAllowed)
                    {
                        AddReasonNotAllowed(ReasonNotAllowed.SubtaskNotAllowed);
                        success = false;
                    }

                    // If the subtask needs confirmation, mark this task as needing confirmation.
                    if (taskState == TaskState.NeedsConfirmation)
                    {
                        // Needing confirmation does not set success to false; it only marks the
                        // parent as needing confirmation.
                        AddReasonNeedsConfirmation(ReasonNeedsConfirmation.SubtaskNeedsConfirmation);
                    }
                }
                logger.LogInfoMessage("Subtasks for task " + GetType().Name + " have been tried");
                logger.LogInfoMessage("Subtasks for task " + GetType().Name + " succeeded : " + ((success) ? "TRUE" : "FALSE"));

                return success;
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception e)
            {
                string message = "Trying subtasks of a task.";
                throw new UnexpectedExceptionCaughtException(message, e);
            }
        }

        internal void DoSubtasks()
        {
            try
            {
                // Do all the subtasks.
                logger.LogInfoMessage("Doing subtasks for task " + GetType().Name);
                // Children are done in the order they were added; the first one that throws stops
                // the rest.
                foreach (ITask subtask in GetChildren())
                {
                    subtask.Do();
                }
                logger.LogInfoMessage("Subtasks for task " + GetType().Name + " are done.");
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception e)
            {
                string message = "Doing subtasks of a task.";
                throw new UnexpectedExceptionCaughtException(message, e);
            }
        }

        internal void UndoSubtasks()
        {
            try
            {
                // Undo all the subtasks.
                logger.LogInfoMessage("Undoing subtasks for task " + GetType().Name);
                ITask[] childTasks = GetChildren();
                // Children are undone in the reverse of the order they were done, so a later
                // child's changes are removed before the earlier work they depend on.
                Array.Reverse(childTasks);   // Reverse the order of the children tasks.
                foreach (ITask subtask in childTasks)
                {
                    // Every child must be Done; if one is not, its Undo throws and the children
                    // still left are not undone.
                    subtask.Undo();
                }
                logger.LogInfoMessage("Subtasks for task " + GetType().Name + " are undone.");
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception e)
            {
                string message = "Undoing subtasks of a task.";
                throw new UnexpectedExceptionCaughtException(message, e);
            }

        }
        
        /// <summary>
        /// Commits the subtasks for this task to the image.
        /// </summary>
        internal void CommitSubtasks(ITaskCommitter taskCommitter)
        {
            try
            {
                // Commit all the subtasks.
                logger.LogInfoMessage("Committing subtasks for " + GetType().Name);
                foreach (ITask subtask in GetChildren())
                {
                    // Children are committed in the order they were added, each with its own
                    // subtasks first, using the same committer.
                    subtask.Commit(taskCommitter);
                }
                logger.LogInfoMessage("Subtasks for task " + GetType().Name + " are committed.");
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception e)
            {
                string message = "Commiting subtasks.";
                throw new UnexpectedExceptionCaughtException(message, e);
            }
        }

        /// <summary>
        /// Commits this task to the image.
        /// </summary>
        internal virtual void CommitTask(ITaskCommitter taskCommitter)
        {
            try
            {
                // Apply the changes to this task.
                taskCommitter.ApplyChanges(this);
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion
    }
}
