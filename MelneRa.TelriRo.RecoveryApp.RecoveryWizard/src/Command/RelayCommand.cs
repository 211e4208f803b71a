using System;
using System.Windows.Input;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.Command
{
    /// <summary>
    /// A command that runs a delegate. CanExecuteChanged follows CommandManager.RequerySuggested,
    /// so CommandManager.InvalidateRequerySuggested() makes bound buttons ask CanExecute again.
    /// </summary>
    public class RelayCommand : ICommand
    {
        /// <summary>
        /// Never null; the constructor rejects a null delegate.
        /// </summary>
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public RelayCommand(Action execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            // A missing action fails here at construction rather than on the first click.
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers go straight to CommandManager; this class never raises the event itself.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // With no predicate the command is always enabled.
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }
}
