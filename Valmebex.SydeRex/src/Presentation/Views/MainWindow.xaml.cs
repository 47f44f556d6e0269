/*
 * The main window: the shell view over the shell view model, with the USB plug/unplug behaviour.
 * Its Context is the UI thread's synchronisation context; Close is the window's own.
 */
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Valmebex.SydeRex.Application;
using Valmebex.SydeRex.Application.Behaviors;
using Valmebex.SydeRex.Application.ViewModels;

namespace Valmebex.SydeRex.Presentation.Views
{
    public partial class MainWindow : Window, IShellView
    {
        public SynchronizationContext Context { get; private set; }

        public MainWindow()
        {
            InitializeComponent();
            Context = new DispatcherSynchronizationContext(Dispatcher);
            new CommsDeviceConnectionBehavior().Attach(this);
            DataContext = new ShellViewModel(this);
        }
    }
}
