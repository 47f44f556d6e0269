/*
 * CNV chart help view model. It takes its display name from the sCNVChartHelpTitle resource entry,
 * so the title comes from resources and can change without code changes.
 */
using Valmebex.MVVM;
using Valmebex.SydeRex.Application;

namespace Valmebex.SydeRex.Application.HelpViewModels
{
    public class CNVChartHelpViewModel : HelpViewModel
    {
        public override string DisplayName
        {
            get
            {
                return Valmebex.SydeRex.Properties.Resources.sCNVChartHelpTitle;
            }
        }

        public CNVChartHelpViewModel()
        {
        }
    }
}
