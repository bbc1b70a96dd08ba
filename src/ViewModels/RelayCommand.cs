/*
 * Adapts delegates to ICommand. Execute calls the stored action, and CanExecute calls the optional
 * predicate or returns true when there is none. Subscriptions to CanExecuteChanged are passed to
 * CommandManager.RequerySuggested, so WPF decides when to query CanExecute again, and this class
 * keeps no handler list.
 */
using System;
using System.Windows.Input;

namespace PLCSim.ViewModels
{
    /// ICommands can be lengthy and require an outside class. ICommands link Model functionality 
    /// successfully with View elements.
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null ? true : _canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }

        public void Execute(object parameter)
        {
            // A null parameter is replaced by the string "<N/A>", so actions never receive null
            // but may receive that string instead of the object they cast to.
            _execute(parameter != null ? parameter : "<N/A>");
        }
    }
}
