/*
 * Holds no state or behaviour beyond a parameterless constructor.
 */
namespace Valmebex.SydeRex.Application.HelpViewModels
{
    class DisplayWindowViewModel
    {
        public DisplayWindowViewModel()
        {
        }
    }
}
