/*
 * A page view model that adds nothing to the Page base class.
 */
using Valmebex.MVVM;

namespace Valmebex.SydeRex.Application.ViewModels
{
    public class HomePageViewModel : Page
    {
        public HomePageViewModel()
        {
        }
    }
}
