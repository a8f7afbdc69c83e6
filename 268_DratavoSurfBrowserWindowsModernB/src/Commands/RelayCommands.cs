using System;
using System.Windows.Input;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Commands
{
    /// <summary>
    /// Represents a command implementation that relays its functionality to delegates for execution and determination of execution ability.
    /// </summary>
    public class RelayCommands : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayCommands"/> class.
        /// </summary>
        /// <param name="execute">
        /// The action to be executed when the command is invoked.
        /// </param>
        /// <param name="canExecute">
        /// A function that determines whether the command can execute.
        /// If not provided, the command can always execute by default.
        /// </param>
        public RelayCommands(Action<object> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        /// <inheritdoc/>
        public event EventHandler CanExecuteChanged
        {
            // Re-query comes from WPF's CommandManager, so CanExecute is re-evaluated on input
            // changes.
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <inheritdoc/>
        public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;

        /// <inheritdoc/>
        public void Execute(object parameter) => _execute(parameter);
    }
}
