using System;
using System.Windows.Input;

namespace UserInterfaceWpf.Commands
{
	/// <summary>
	/// An ICommand that runs the given action with the command parameter.
	/// </summary>
	public class Command : ICommand
	{
		private readonly Action<object> _execute;
		/// <summary>
		/// Fixed at construction: CanExecute returns it for any parameter, so a requery never
		/// changes the answer.
		/// </summary>
		private readonly bool _canExecute;

		public Command(Action<object> execute, bool canExecute)
		{
			_execute = execute ?? throw new ArgumentNullException(nameof(execute));
			_canExecute = canExecute;
		}

		public event EventHandler CanExecuteChanged
		{
			// CommandManager holds RequerySuggested handlers weakly, so a subscriber must keep its
			// own reference to the handler.
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		public bool CanExecute(object parameter) => _canExecute;

		public void Execute(object parameter) => _execute(parameter);
	}
}
