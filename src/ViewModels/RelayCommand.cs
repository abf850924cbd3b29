/*
 * Two ICommand adapters for bindings. One runs a parameterless action and asks an optional
 * predicate. The other passes a typed CommandParameter to its action. Both hook CanExecuteChanged
 * to CommandManager.RequerySuggested, so WPF asks CanExecute again after its own input and focus
 * changes, not when the view model calls it.
 */
using System.Windows.Input;

namespace OutfitManager.ViewModels
{
    /// <summary>
    /// ICommand over a parameterless action, enabled while canExecute (if any) says so.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool>? _canExecute;

        public RelayCommand(Action execute, Func<bool>? canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler? CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <summary>
        /// Without a predicate the command is always enabled.
        /// </summary>
        public bool CanExecute(object? parameter) => _canExecute?.Invoke() ?? true;

        public void Execute(object? parameter) => _execute();
    }

    /// <summary>
    /// ICommand that hands its binding's CommandParameter to the action.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public RelayCommand(Action<T> execute)
        {
            _execute = execute;
        }

        public event EventHandler? CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <summary>
        /// No predicate exists here, so the typed command is always enabled.
        /// </summary>
        public bool CanExecute(object? parameter) => true;

        public void Execute(object? parameter)
        {
            // A parameter that is null or of another type is dropped, so the action never receives
            // a wrong value; for a value type T, a null parameter never matches.
            if (parameter is T value)
            {
                _execute(value);
            }
        }
    }
}
