/*
 * A labelled command: display name, description (tooltip), the command and a command that closes it.
 */
using System.Windows.Input;

namespace Valmebex.MVVM
{
	public class CommandViewModel : ViewModel
	{
		private ICommand m_Command;
		private ICommand m_CloseCommand;
		private string m_Description;

		public ICommand Command
		{
			get { return m_Command; }
			set
			{
				m_Command = value;
				OnPropertyChanged(() => Command);
			}
		}

		public ICommand CloseCommand
		{
			get { return m_CloseCommand; }
			set
			{
				m_CloseCommand = value;
				OnPropertyChanged(() => CloseCommand);
			}
		}

		public string Description
		{
			get { return m_Description; }
			set
			{
				m_Description = value;
				OnPropertyChanged(() => Description);
			}
		}
	}
}
