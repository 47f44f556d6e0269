/*
 * LCF report help view model. Its display name is read from the sLCFReport resource entry, which,
 * unlike other help views, has no HelpTitle suffix.
 */
using Valmebex.MVVM;
using Valmebex.SydeRex.Application;

namespace Valmebex.SydeRex.Application.HelpViewModels
{
    public class LCFReportHelpViewModel : HelpViewModel
    {
        public override string DisplayName
        {
            get
            {
                return Valmebex.SydeRex.Properties.Resources.sLCFReport;
            }
        }

        public LCFReportHelpViewModel()
        {
        }
    }
}
