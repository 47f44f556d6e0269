/*
 * Holds the state of a shared progress indicator that other view models drive through mediator
 * messages rather than direct calls. A StartProcess message resets the percentage to zero, marks
 * the bar running and indeterminate, and wraps the sender's cancel action in a command.
 * FinishProcess clears both flags and drops that command. Each property setter raises a change
 * notification so the bound view updates.
 */
#region

using System.Threading;
using Valmebex.MVVM;
using Valmebex.MVVM.Messaging;

#endregion

namespace Valmebex.SydeRex.Application.ViewModels
{
    public class ProgressBarViewModel : ViewModel
    {
        private readonly SynchronizationContext m_context;
        private bool m_IsIndeterminate;
        private bool m_IsRunning;
        private double m_ProgressPercentage;
        private RelayCommand m_CancelReadbackCommand;
        #region PublicProperties

        public bool IsIndeterminate
        {
            get { return m_IsIndeterminate; }

            set
            {
                m_IsIndeterminate = value;
                OnPropertyChanged(() => IsIndeterminate);
            }
        }

        public bool IsRunning
        {
            get { return m_IsRunning; }

            set
            {
                m_IsRunning = value;
                OnPropertyChanged(() => IsRunning);
            }
        }

        public double ProgressPercentage
        {
            get { return m_ProgressPercentage; }

            set
            {
                m_ProgressPercentage = value;
                OnPropertyChanged(() => ProgressPercentage);
            }
        }

        /// <summary>
        /// Null whenever no process is running or the starter gave no cancel action, so a binding
        /// to it has nothing to execute.
        /// </summary>
        public RelayCommand CancelReadbackCommand
        {
            get { return m_CancelReadbackCommand; }
            set
            {
                m_CancelReadbackCommand = value;
                OnPropertyChanged(() => CancelReadbackCommand);
            }
        }
        #endregion

        #region Constructor

        public ProgressBarViewModel(SynchronizationContext context)
        {
            m_context = context;
        }
        #endregion

        #region MessageSinks

        /// <summary>
        /// Runs when a StartProcess message is posted, for example by the readback code with
        /// Device.CancelReadback as the callback.
        /// </summary>
        [MediatorMessageSink(MessageKeys.StartProcess)]
        public void StartProcess(System.Action OnCancelCallback)
        {
            ProgressPercentage = 0;
            IsIndeterminate = IsRunning = true;
            if (OnCancelCallback != null)
                CancelReadbackCommand = new RelayCommand((p) => OnCancelCallback());
        }

        [MediatorMessageSink(MessageKeys.FinishProcess)]
        public void StopProcess(bool success)
        {
            IsIndeterminate = IsRunning = false;
            CancelReadbackCommand = null;
        }
        #endregion
    }
}
