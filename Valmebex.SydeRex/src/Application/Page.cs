/*
 * Base of the pages the shell navigates to (Nav.Service): a view model with a busy flag that can
 * refuse navigation by overriding PreNavigate.
 */
using Valmebex.MVVM;
using Valmebex.MVVM.Messaging;

namespace Valmebex.SydeRex.Application
{
    public class Page : ViewModel, INavigable
    {
        bool m_IsBusy;

        /// <summary>
        /// Gets or sets whether the page is busy (the shell shows its busy state).
        /// </summary>
        public bool IsBusy
        {
            get { return m_IsBusy; }
            set
            {
                m_IsBusy = value;
                OnPropertyChanged(() => IsBusy);
            }
        }

        /// <summary>
        /// Whether navigating to this page may go ahead.
        /// </summary>
        public virtual bool PreNavigate()
        {
            return true;
        }
    }
}
