/*
 * The program's start: points the database at the data folder, starts the device manager and
 * shows the main window; on exit the device manager is stopped with its devices.
 */
using System.Windows;
using GeneralSettings;
using Valmebex.SydeRex.Application;
using Valmebex.SydeRex.Presentation.Views;
using Valmebex.SydeRex.SydeRexDatabase;

namespace Valmebex.SydeRex
{
    public partial class App : System.Windows.Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            DbAdapter.SetDataPath(LocationSettings.GetCurrentPhocusDBPath());
            Device.Manager.Start();
            new MainWindow().Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Device.Manager.Stop(true);
            base.OnExit(e);
        }
    }
}
