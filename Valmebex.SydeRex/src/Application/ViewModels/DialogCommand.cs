/*
 * Describes one dialog button as a command view model tagged with a dialog command type. The
 * static factory builds the standard accept button with the localized OK caption and, when a
 * callback is given, a command that runs it.
 */
using System;
using Valmebex.MVVM;

namespace Valmebex.SydeRex.Application.ViewModels
{
    public class DialogCommand : CommandViewModel
    {
        private DialogCommandType m_CommandType;
        public DialogCommandType CommandType
        {
            get { return m_CommandType; }
            set
            {
                m_CommandType = value;
                OnPropertyChanged(() => CommandType);
            }
        }

        public DialogCommand(DialogCommandType type)
        {
            CommandType = type;
        }

        public static DialogCommand GetOKCommand(Action onExecuteCallback = null)
        {
            DialogCommand okCommand = new DialogCommand(DialogCommandType.Accept) { DisplayName = Properties.Resources.sOK };
            // With no callback the Command stays as the base class leaves it; DialogViewModel
            // still wraps it, so pressing the button closes the dialog.
            if (onExecuteCallback != null)
            {
                okCommand.Command = new RelayCommand(p => { onExecuteCallback(); });
            }

            return okCommand;
        }
    }
}
