namespace MelneRa.TelriRo.RecoveryApp.Tasks
{
    using MelneRa.TelriRo.Common.Exceptions;

    /// <summary>
    /// Call a task method from an unallowed state.
    /// </summary>
    public class CannotCallMethodFromCurrentTaskStateException : TelriRoException
    {
        /// <summary>
        /// The method name.
        /// </summary>
        private readonly string methodName; 

        /// <summary>
        /// The current task state.
        /// </summary>
        private readonly TaskState currentTaskState; 

        /// <summary>
        /// Initializes a new instance of the <see cref="CannotCallMethodFromCurrentTaskStateException"/> class.
        /// </summary>
        /// <param name="methodName">
        /// The method name.
        /// </param>
        /// <param name="currentTaskState">
        /// The current task state.
        /// </param>
        public CannotCallMethodFromCurrentTaskStateException(string methodName, TaskState currentTaskState)
            : base("Cannot call this method from the current task state.")
        {
            this.methodName = methodName;
            this.currentTaskState = currentTaskState; 
        }

        /// <summary>
        /// Gets the method name.
        /// </summary>
        /// <value>The method name.</value>
        public string MethodName
        {
            get
            {
                return this.methodName; 
            }
        }

        /// <summary>
        /// Gets the current state of the task.
        /// </summary>
        /// <value>The current state of the task.</value>
        public TaskState CurrentTaskState
        {
            get
            {
                return this.currentTaskState; 
            }
        }
    }
}
