using System;
using System.Windows.Input;

namespace ObjectPresentation
{
    /// <summary>
    /// A command that runs an action, enabled while a predicate holds.
    /// </summary>
    public class GeneralCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        /// <summary>
        /// Creates a command.
        /// </summary>
        /// <param name="execute">The action run by the command.</param>
        /// <param name="canExecute">Tells whether the command can run.</param>
        public GeneralCommand(Action<object> execute, Predicate<object> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <inheritDoc />
        public bool CanExecute(object parameter)
        {
            return _canExecute(parameter);
        }

        /// <inheritDoc />
        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        /// <summary>
        /// Raised when WPF re-queries its commands, as for its own routed commands.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // Handlers go to the static RequerySuggested event, so WPF re-evaluates CanExecute
            // whenever it re-queries all commands. This class never raises the event itself, so a
            // change in the predicate's inputs shows up only on the next global re-query.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
