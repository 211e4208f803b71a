/*
 * Exception that carries the ITask it concerns alongside a caller-supplied message, so whoever
 * catches it can read that task back through the Task property.
 */
namespace MelneRa.TelriRo.RecoveryApp.Tasks
{
    using MelneRa.TelriRo.Common.Exceptions;

    public class ImproperlyConfiguredTaskException : TelriRoException
    {
        private readonly ITask task; 

        public ImproperlyConfiguredTaskException(ITask task, string message)
            : base(message)
        {
            this.task = task; 
        }

        public ITask Task
        {
            get
            {
                return this.task; 
            }
        }
    }
}
