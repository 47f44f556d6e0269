/*
 * Lets a WPF window report device changes: after the window loads, its native handle is registered
 * with Device.Manager for device-change notifications and a message hook forwards every window
 * message to the manager. Detaching clears the manager's device handlers and removes that hook.
 */
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Interop;

namespace Valmebex.SydeRex.Application.Behaviors
{
    public class CommsDeviceConnectionBehavior : Behavior<Window>
    {
        HwndSourceHook _hook = null;
        public const int WM_DEVICECHANGE = 0x0219;

        protected override void OnAttached()
        {
            base.OnAttached();
            // The handle is zero until the window's native source exists, so wiring waits for
            // Loaded.
            this.AssociatedObject.Loaded += (s, e) => WireUpWndProc();

        }

        protected override void OnDetaching()
        {
            RemoveWndProc();
            base.OnDetaching();
        }

        private void WireUpWndProc()
        {
            var hwnd = new WindowInteropHelper(this.AssociatedObject).Handle;
            var source = HwndSource.FromHwnd(hwnd);
            Device.Manager.RegisterForDeviceChange(hwnd);
            if (source != null)
            {
                _hook = new HwndSourceHook(WndProc);
                source.AddHook(_hook);
            }
        }

        private void RemoveWndProc()
        {
            var hwnd = new WindowInteropHelper(this.AssociatedObject).Handle;
            var source = HwndSource.FromHwnd(hwnd);
            Device.Manager.ClearDeviceHandlers();
            if (source != null)
            {
                source.RemoveHook(_hook);
            }
        }

        private System.IntPtr WndProc(System.IntPtr hwnd, int msg, System.IntPtr wParam, System.IntPtr lParam,
                                                  ref bool handled)
        {
            Device.Manager.RegisterWindowsMessagesHandler(hwnd, msg, wParam, lParam);

            // Leaving handled false and returning zero lets WPF process each message normally
            // after forwarding it.
            return System.IntPtr.Zero;
        }
    }
}
