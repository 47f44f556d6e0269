/*
 * Sound help view model. Its display name comes from the sViewSoundHelp resource entry, and it has
 * no other behaviour.
 */
using Valmebex.SydeRex.Application;

namespace Valmebex.SydeRex.Application.HelpViewModels
{
	public class SoundHelpViewModel : HelpViewModel
	{
		public override string DisplayName
		{
			get
			{
				return Valmebex.SydeRex.Properties.Resources.sViewSoundHelp;
			}
		}

		public SoundHelpViewModel()
		{
		}
	}
}
