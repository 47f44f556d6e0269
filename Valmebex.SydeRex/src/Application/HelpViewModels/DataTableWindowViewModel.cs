/*
 * Holds no state or behaviour beyond a parameterless constructor.
 */
using Valmebex.MVVM;
using Valmebex.SydeRex.Application;

namespace Valmebex.SydeRex.Application.HelpViewModels
{
    class DataTableWindowViewModel
    {
        public DataTableWindowViewModel()
        {
        }
    }
}
