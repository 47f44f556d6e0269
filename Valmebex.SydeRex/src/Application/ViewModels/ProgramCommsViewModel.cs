/*
 * Local programming screen. It builds ModemVM from SelectedConfig and uses a LocalRoutine to
 * decide CanAuto and DisplayModem. It turns ModemMode on and lets PreNavigate succeed only while
 * Device.Manager reports a connected device.
 */
using System.Threading;

using Valmebex.MVVM;
using Valmebex.MVVM.Messaging;
using Valmebex.Data;
using Valmebex.SydeRex.Foundation;
using Valmebex.SydeRex.SydeRexDatabase;
using System.Windows;
using Valmebex.SydeRex.Properties;

namespace Valmebex.SydeRex.Application.ViewModels
{
    public class ProgramCommsViewModel : ProgramViewModel
    {
        public ProgramCommsViewModel(SynchronizationContext context, Configuration SavedConfig = null):base(context, SavedConfig)
        {              
            ModemVM = new ModemViewModel(SelectedConfig);
            Routine = new LocalRoutine();
            CanAuto = Routine.CanAuto();
            DisplayModem = Routine.DisplayModem();
            ModemMode = true;
        }

        public override bool PreNavigate()
        {
            return Device.Manager.isDeviceConnected;
        }
    }
}
