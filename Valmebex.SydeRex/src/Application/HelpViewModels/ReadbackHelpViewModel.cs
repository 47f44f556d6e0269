/*
 * Readback help view model whose display name is a fixed string and not a resource entry.
 */
using Valmebex.SydeRex.Application;

namespace Valmebex.SydeRex.Application.HelpViewModels
{
	public class ReadbackHelpViewModel : HelpViewModel
	{
		public override string DisplayName
		{
			get
			{
				return "Readback Help";
			}
		}

		public ReadbackHelpViewModel()
		{
		}
	}
}
