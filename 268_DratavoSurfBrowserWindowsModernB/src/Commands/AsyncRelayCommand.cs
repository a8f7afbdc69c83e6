using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Commands
{
    /// <summary>
    /// A command whose action is asynchronous; it cannot run again while a run is in progress.
    /// </summary>
    public class AsyncRelayCommand : ICommand
    {
        private readonly Func<object, Task> _execute;
        private readonly Func<object, bool> _canExecute;
        private bool _isExecuting;

        public AsyncRelayCommand(Func<object, Task> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <summary>
        /// While a run is in progress the command reports that it cannot execute, whatever the
        /// predicate says.
        /// </summary>
        public bool CanExecute(object parameter) => !_isExecuting && (_canExecute?.Invoke(parameter) ?? true);

        /// <summary>
        /// async void: an exception from the action is rethrown after the finally block and reaches
        /// the synchronization context, not the caller.
        /// </summary>
        public async void Execute(object parameter)
        {
            // Set before the first await, so a caller that checks CanExecute cannot start a second
            // run.
            _isExecuting = true;
            try
            {
                await _execute(parameter);
            }
            finally
            {
                // Reset in finally, so a failing action does not leave the command disabled.
                _isExecuting = false;
                // Makes bound controls ask CanExecute again now, rather than on the next input.
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }
}
