/*
 * Two ICommand implementations built from delegates: the plain one takes its action and an
 * optional enable check through properties, and the generic one casts the command parameter to T
 * and is always enabled. Both forward CanExecuteChanged subscriptions to
 * CommandManager.RequerySuggested, so WPF re-queries CanExecute after its own input events.
 */
using System;
using System.Windows.Input;

namespace DgnValidatorAgent.Helpers
{
	/// <summary>
	/// Komanda, kuras darbību un izpildes nosacījumu uzdod ar deleģātiem
	/// </summary>
	public class DelegateCommand : ICommand
	{
		public Action CommandAction { get; set; }

		public Func<bool> CanExecuteFunc { get; set; }

		public void Execute(object parameter)
		{
			// CommandAction must be set before the command runs; a null action throws
			// NullReferenceException.
			CommandAction();
		}

		public bool CanExecute(object parameter)
		{
			return CanExecuteFunc == null || CanExecuteFunc();
		}

		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}
	}

	/// <summary>
	/// Komanda ar parametru
	/// </summary>
	public class DelegateCommand<T> : ICommand
	{
		private readonly Action<T> commandAction;

		public DelegateCommand(Action<T> commandAction)
		{
			this.commandAction = commandAction;
		}

		public void Execute(object parameter)
		{
			// A parameter that is not a T throws InvalidCastException, and null throws when T is a
			// value type.
			commandAction((T) parameter);
		}

		public bool CanExecute(object parameter)
		{
			return true;
		}

		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}
	}
}
