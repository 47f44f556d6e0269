/*
 * Saves edits from a text box straight to the database. Each non-empty text change opens a new
 * database context, looks up the stored comment whose logger serial and timestamp match the bound
 * CommentViewModel, and overwrites its text. The database is written on every keystroke.
 */
using Valmebex.SydeRex.Application.ViewModels;
using Valmebex.SydeRex.SydeRexDatabase;
using System.Data.Entity;
using System.Linq;
using System.Windows.Controls;

namespace Valmebex.SydeRex.Presentation.Views
{
    public partial class CommentView : UserControl
    {

        public CommentView()
        {
            this.InitializeComponent();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            // Clearing the box to empty text is not saved, so the stored comment keeps its last
            // non-empty value.
            if (tb.Text != null && tb.Text != "")
            {
                CommentViewModel comment = this.DataContext as CommentViewModel;
                using (SydeRexEntities manager = DbAdapter.GetNewAdapter())
                {
                    // Serial and Date together identify the stored row; when no row matches,
                    // nothing is created and SaveChanges has nothing to write.
                    Comment cmnt = manager.Comments.Where(c => c.logger_serial == comment.Serial && c.timestamp == comment.Date).FirstOrDefault();
                    if (cmnt!= null)
                    {
                        cmnt.comment_text = tb.Text;
                    }
                    manager.SaveChanges();
                }
            }
        }
    }
}
