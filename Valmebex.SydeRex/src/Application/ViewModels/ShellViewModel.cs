/*
 * The main window's view model: owns the main menu and the progress bar, and keeps the page posted
 * on Navigate, the toast posted on ShowToast and the dialog posted on ShowDialog until it closes.
 * Messages arrive on a worker thread: the sinks only set properties, which the bindings marshal.
 */
using Valmebex.MVVM;
using Valmebex.MVVM.Messaging;
using Valmebex.SydeRex.Application.EventArgs;

namespace Valmebex.SydeRex.Application.ViewModels
{
    public class ShellViewModel : ViewModel
    {
        private Page m_CurrentPage;
        private Toast m_Toast;
        private DialogViewModel m_Dialog;

        public MainMenu MainMenu { get; private set; }

        public ProgressBarViewModel ProgressBar { get; private set; }

        public Page CurrentPage
        {
            get { return m_CurrentPage; }
            set
            {
                m_CurrentPage = value;
                OnPropertyChanged(() => CurrentPage);
            }
        }

        public Toast Toast
        {
            get { return m_Toast; }
            set
            {
                m_Toast = value;
                OnPropertyChanged(() => Toast);
            }
        }

        public DialogViewModel Dialog
        {
            get { return m_Dialog; }
            set
            {
                m_Dialog = value;
                OnPropertyChanged(() => Dialog);
            }
        }

        public ShellViewModel(IShellView view)
        {
            MainMenu = new MainMenu(view.Context);
            ProgressBar = new ProgressBarViewModel(view.Context);
        }

        [MediatorMessageSink(MessageKeys.Navigate)]
        public void Navigate(Page page)
        {
            CurrentPage = page;
        }

        [MediatorMessageSink(MessageKeys.ShowToast)]
        public void ShowToast(Toast toast)
        {
            Toast = toast;
        }

        [MediatorMessageSink(MessageKeys.ShowDialog)]
        void ShowDialog(ShowDialogEventArgs e)
        {
            DialogViewModel dialog = e.Dialog;
            dialog.RequestClose += (s, a) => { if (Dialog == dialog) Dialog = null; };
            Dialog = dialog;
        }
    }
}
