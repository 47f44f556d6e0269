/*
 * A command that runs the given action with the command parameter; it can always execute.
 */
using System;
using System.Windows.Input;

namespace Valmebex.MVVM
{
	public class RelayCommand : ICommand
	{
		private readonly Action<object> m_Execute;

		public RelayCommand(Action<object> execute)
		{
			m_Execute = execute;
		}

		// Never raised: the command can always execute.
		public event EventHandler CanExecuteChanged { add { } remove { } }

		public bool CanExecute(object parameter)
		{
			return true;
		}

		public void Execute(object parameter)
		{
			m_Execute(parameter);
		}
	}
}
