/*
 * Builds a dialog from a header, content and buttons, and asks the rest of the application to show
 * it through the mediator. Each button's command is replaced by one that first closes the dialog
 * and then runs the button's previous command, so every button dismisses the dialog. ShowDialog
 * falls back to a single OK button when no buttons are passed.
 */
using System.Linq;
using System.Collections.Generic;
using System.Windows.Input;
using Valmebex.MVVM;
using Valmebex.MVVM.Messaging;
using Valmebex.SydeRex.Application.EventArgs;

namespace Valmebex.SydeRex.Application.ViewModels
{
    public class DialogViewModel : ViewModel
    {
        private IEnumerable<DialogCommand> m_Commands;
        public IEnumerable<DialogCommand> Commands
        {
            get { return m_Commands; }
            private set
            {
                m_Commands = value;
                OnPropertyChanged(() => Commands);
            }
        }

        private object m_Content;
        public object Content
        {
            get { return m_Content; }
            set
            {
                m_Content = value;
                OnPropertyChanged(() => Content);
            }
        }

        public DialogViewModel(IEnumerable<DialogCommand> commands)
        {
            // The DialogCommand objects passed in are modified in place; passing the same objects
            // to another dialog wraps the already wrapped command again.
            foreach (DialogCommand command in commands)
            {
                // Captured per iteration so each wrapper calls its own button's earlier command,
                // not the one from the last loop pass.
                ICommand originalCommand = command.Command;

                command.Command = new RelayCommand(p =>
                {
                    // Close runs before the original command, so the callback sees the dialog
                    // already closed; the original command always receives a null parameter,
                    // whatever the view passes.
                    Close();

                    if (originalCommand != null)
                    {
                        originalCommand.Execute(null);
                    }
                });
            }

            // Copied to an array so Commands is a fixed snapshot, not a lazily evaluated sequence
            // that would be re-enumerated.
            Commands = commands.ToArray();
        }

        public DialogViewModel(DialogCommand command)
            : this(new DialogCommand[] { command })
        {
        }

        public DialogViewModel()
            : this(DialogCommand.GetOKCommand())
        {
        }

        public static DialogViewModel ShowDialog(string header, object content, IEnumerable<DialogCommand> commands = null)
        {
            DialogViewModel dvm = null;
            if (commands == null)
            {
                dvm = new DialogViewModel();
            }
            else
            {
                dvm = new DialogViewModel(commands);
            }

            dvm.DisplayName = header;
            dvm.Content = content;

            // Posted after header and content are set, so receivers get a complete dialog; the
            // same instance is returned so the caller can keep a reference to it.
            Mediator.PostMessage(MessageKeys.ShowDialog, new ShowDialogEventArgs()
            {
                Dialog = dvm
            });

            return dvm;
        }
    }
}
