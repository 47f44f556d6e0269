/*
 * Holds one comment for display: a title and text that notify bound views when changed, plus a
 * label, serial, date and id fixed by the constructor.
 */
using System;
using System.Threading;

namespace Valmebex.SydeRex.Application.ViewModels
{
    class CommentViewModel : WorkspaceViewModel
    {
        /// <summary>
        /// Property Declarations
        /// </summary>
        private string m_CommentText;
         public string CommentText
        {
            get { return m_CommentText; }
            set
            {
                m_CommentText = value;
                OnPropertyChanged(() => CommentText);
            }
        }

        private string m_CommentTitle;
        public string CommentTitle
        {
            get { return m_CommentTitle; }
            set
            {
                m_CommentTitle = value;
                OnPropertyChanged(() => CommentTitle);
            }
        }

        /// <summary>
        /// LabelText, Serial, Date and ID are auto-properties without change notification, so a
        /// view sees only the values set at construction.
        /// </summary>
        public string LabelText
        {
            get;
            set;
        }

        public long Serial
        {
            get;
            set;
        }

        public DateTime Date
        {
            get;
            set;
        }

        public int ID { get; set; }
        /// <summary>
        /// Constructors
        /// </summary>
        public CommentViewModel(SynchronizationContext synContext, string Title, string Comment, long serial, DateTime date, int id)
        {

            LabelText = Properties.Resources.sComments;
            // Assigning through the properties raises change notifications even during
            // construction, before any view can be listening.
            CommentTitle = Title;
            CommentText = Comment;
            Serial = serial;
            Date = date;
            ID = id;
        }

    }
}
