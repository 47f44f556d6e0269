// Stand-in for USBClassLibrary.USBClass (outside Windows library that lists USB devices and their COM ports).
// No USB bus here: the attached devices come from the environment variable SYDEREX_USB_DEVICES,
// "port=serial" entries separated by ';' (e.g. /tmp/syderex/ttyA=PX000123), each a device VID 16C0 PID 0433.
using System;
using System.Collections.Generic;
using System.Linq;

namespace USBClassLibrary
{
    public static class USBClass
    {
        public const string DevicesVariable = "SYDEREX_USB_DEVICES";
        const string InterfaceGuid = "{A5DCBF10-6530-11D2-901F-00C04FB951ED}";
        static List<DeviceProperties> lastRead;

        public struct DeviceProperties
        {
            public string COMPort;
            public string DeviceInstancePath;
        }

        public class USBDeviceEventArgs : EventArgs
        {
            public string DeviceName { get; set; }
        }

        public delegate void USBDeviceEventHandler(object sender, USBDeviceEventArgs e);
        public static event USBDeviceEventHandler USBDeviceAttached;
        public static event USBDeviceEventHandler USBDeviceRemoved;

        static string InstancePath(uint vid, uint pid, string serial) => $@"USB\VID_{vid:X4}&PID_{pid:X4}\{serial}";

        static List<DeviceProperties> Read()
        {
            return (Environment.GetEnvironmentVariable(DevicesVariable) ?? "").Split(';')
                .Select(e => e.Trim()).Where(e => e.Contains('='))
                .Select(e => new DeviceProperties
                {
                    COMPort = e.Substring(0, e.LastIndexOf('=')),
                    DeviceInstancePath = InstancePath(0x16C0, 0x0433, e.Substring(e.LastIndexOf('=') + 1))
                }).ToList();
        }

        // the two flags are passed as (true, false) by the callers and mean nothing here
        public static IEnumerable<DeviceProperties> GetUSBDevices(uint vid, uint pid, bool presentOnly, bool flag)
        {
            return Read().Where(d => d.DeviceInstancePath.StartsWith(InstancePath(vid, pid, ""), StringComparison.OrdinalIgnoreCase)).ToList();
        }

        public static bool GetUSBDevice(uint vid, uint pid, ref DeviceProperties properties, bool presentOnly, bool flag)
        {
            return GetUSBDeviceByInstancePath(vid, pid, null, ref properties, presentOnly, flag);
        }

        public static bool GetUSBDeviceByInstancePath(uint vid, uint pid, string serial, ref DeviceProperties properties, bool presentOnly, bool flag)
        {
            foreach (var d in GetUSBDevices(vid, pid, presentOnly, flag))
            {
                if (serial == null || string.Equals(d.DeviceInstancePath, InstancePath(vid, pid, serial), StringComparison.OrdinalIgnoreCase))
                {
                    properties = d;
                    return true;
                }
            }
            return false;
        }

        // Takes the list that later ProcessWindowsMessage calls compare against
        public static bool RegisterForDeviceChange(bool register, IntPtr recipient)
        {
            lastRead = register ? Read() : null;
            return true;
        }

        // Re-reads the list and raises attached/removed for the entries that appeared/disappeared since the last read
        public static void ProcessWindowsMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            var now = Read();
            var before = lastRead ?? now;
            lastRead = now;
            foreach (var d in now.Except(before))
                USBDeviceAttached?.Invoke(null, new USBDeviceEventArgs { DeviceName = DeviceName(d) });
            foreach (var d in before.Except(now))
                USBDeviceRemoved?.Invoke(null, new USBDeviceEventArgs { DeviceName = DeviceName(d) });
        }

        static string DeviceName(DeviceProperties d) => @"\\?\" + d.DeviceInstancePath.Replace('\\', '#') + "#" + InterfaceGuid;
    }
}
