/*
 * Map help view model. It takes its display name from the sViewMapHelp resource entry and has no
 * other state or behaviour.
 */
using Valmebex.MVVM;

namespace Valmebex.SydeRex.Application.HelpViewModels
{
	public class MapHelpViewModel : HelpViewModel
    {
        public override string DisplayName
        {
            get
            {
                return Valmebex.SydeRex.Properties.Resources.sViewMapHelp;
            }
        }

        public MapHelpViewModel()
        {
        }
    }
}
