/*
 * A page base class that exposes the stored restricted setting as two read-only opposites for
 * views to bind to. Both are read from settings on each access and raise no change notification.
 */
using Valmebex.MVVM;

namespace Valmebex.SydeRex.Application.ViewModels
{
    public class WorkspaceViewModel : Page
    {
        public bool IsNotRestricted
        {
            get
            {
                return !System.Convert.ToBoolean(Valmebex.SydeRex.Properties.Settings.Default.IsRestricted);
            }
        }
        public bool IsRestricted
        {
            get
            {
                return System.Convert.ToBoolean(Valmebex.SydeRex.Properties.Settings.Default.IsRestricted);
            }
        }

        public WorkspaceViewModel()
        {
        }
    }
}
