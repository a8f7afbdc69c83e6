// Stands in for Prism 5's Microsoft.Practices.Prism.Commands (package Prism.Mvvm): DelegateCommand for the pages' buttons.
namespace Microsoft.Practices.Prism.Commands
{
    using System;
    using System.Windows.Input;

    public abstract class DelegateCommandBase : ICommand
    {
        private readonly Action<object> _execute;

        protected DelegateCommandBase(Action<object> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        /// <summary>
        /// Handlers are ignored here; Prism raises this event.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute(parameter);
    }

    public class DelegateCommand : DelegateCommandBase
    {
        public DelegateCommand(Action executeMethod)
            : base(o => executeMethod())
        {
            if (executeMethod == null)
            {
                throw new ArgumentNullException(nameof(executeMethod));
            }
        }
    }
}
