/*
 * Abstract base for the help view models. It adds nothing to ViewModel, and only subclasses can
 * construct it.
 */
using Valmebex.SydeRex.Application;
using Valmebex.MVVM;

namespace Valmebex.SydeRex.Application.HelpViewModels
{
	public abstract class HelpViewModel : ViewModel
	{
		protected HelpViewModel()
		{
		}
	}
}
