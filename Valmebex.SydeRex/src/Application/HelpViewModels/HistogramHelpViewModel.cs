/*
 * Histogram help view model. It takes its display name from the sHistogramHelpTitle entry in the
 * project resources.
 */
using Valmebex.SydeRex.Application;
using Valmebex.MVVM;

namespace Valmebex.SydeRex.Application.HelpViewModels
{
	public class HistogramHelpViewModel : HelpViewModel
	{
		public override string DisplayName
		{
			get
			{
				return Valmebex.SydeRex.Properties.Resources.sHistogramHelpTitle;
			}
		}

		public HistogramHelpViewModel()
		{
		}
	}
}
