/*
 * View model for a closable, categorised link whose shown content falls back to its display name.
 * Each property raises a change notification through the base class so bound views refresh.
 */
namespace Valmebex.SydeRex.Application
{
    /// <summary>
    /// Hotlink view model.
    /// </summary>  
    public class Hotlink : Valmebex.MVVM.CommandViewModel
    {
        /// <summary>
        /// Local copy of the closable by user property.
        /// </summary>    
        bool m_ClosableByUser;

        /// <summary>
        /// Local copy of the content property.
        /// </summary>
        object m_Content;

        /// <summary>
        /// Local copy of the Category property.
        /// </summary>
        string m_Category;


        #region Public Properties
        /// <summary>
        /// Gets or sets whether this Hotlink can be closed by the user.
        /// </summary>
        public bool ClosableByUser
        {
            get { return m_ClosableByUser; }
            set
            {
                // The change notification is raised on every assignment, even when the new value
                // equals the old one.
                m_ClosableByUser = value;
                OnPropertyChanged(() => ClosableByUser);
            }
        }

        /// <summary>
        /// Gets or sets the content of this Hotlink.
        /// </summary>
        public object Content
        {
            // If no content has been assigned, or it was set back to null, the link shows its
            // DisplayName. A link built with only a display name therefore still renders text.
            get { return m_Content ?? DisplayName; }
            set
            {
                m_Content = value;
                OnPropertyChanged(() => Content);
            }
        }

        /// <summary>
        /// Gets or sets the Category of this Hotlink.
        /// </summary>
        public string Category
        {
            get { return m_Category; }
            set
            {
                m_Category = value;
                OnPropertyChanged(() => Category);
            }
        }
        #endregion
    }
}
