using System;
using System.Collections.Generic;
using System.Linq;
using USBClassLibrary;

namespace Valmebex.CommsObserver
{
    public class DeviceEventArgs : EventArgs
    {
        public string CommsPort { get; set; }
        public string DeviceSerial { get; set; }
    }

    public class CommsAdaptor
    {
        /// <summary>
        /// This event is fired when a Valmebex comms module is attached and connected.
        /// </summary>
        public static event EventHandler<DeviceEventArgs> USBDeviceAttached;
        public static event EventHandler<DeviceEventArgs> USBDeviceRemoved;

        /// <summary>
        /// Causes the CommsAdaptor to register for USB device changes.
        /// </summary>
        /// <remarks>
        /// In a winforms or wpf application, the hRecipent will be recieved by you from windows by 
        ///  hooking to the app's message loop. 
        /// <br/>
        /// In a windows service, the ServiceBase.ServiceHandle will bubble down to you.
        /// </remarks>
        public static bool RegisterForDeviceChange(IntPtr hRecipent)
        {
            USBClass.USBDeviceAttached += new USBClass.USBDeviceEventHandler(UsbComPort_USBDeviceAttached);
            USBClass.USBDeviceRemoved += new USBClass.USBDeviceEventHandler(UsbComPort_USBDeviceRemoved);
            return USBClass.RegisterForDeviceChange(true, hRecipent);
        }

        /// <summary>
        /// Clears any APP handlers to the comms device attached and removed events
        /// </summary>
        /// <remarks>
        /// This function should be called by any apps consuming the dll when they are shutting down, so that
        ///  they are removed.
        /// </remarks>
        public static void ClearUSBHandlers()
        {
            USBClass.USBDeviceAttached -= new USBClass.USBDeviceEventHandler(UsbComPort_USBDeviceAttached);
            USBClass.USBDeviceRemoved -= new USBClass.USBDeviceEventHandler(UsbComPort_USBDeviceRemoved);
        }
        /// <summary>
        /// Allows the CommsAdaptor to respond to a message in the message loop
        /// </summary>
        /// <remarks>
        /// In a winforms or wpf application, this will be received from windows by 
        ///  hooking to the app's message loop. 
        /// <br/>
        /// In a windows service, the ServiceBase.ServiceHook will bubble down to you.
        /// </remarks>
        public static void RegisterWindowsMessagesHandler(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            USBClass.ProcessWindowsMessage(hwnd, msg, wParam, lParam);
        }

        public static string FindComPortBySerial(uint VID, uint PID, string deviceSerial)
        {
            USBClass.DeviceProperties properties = default(USBClass.DeviceProperties);
            if (USBClass.GetUSBDeviceByInstancePath(VID, PID, deviceSerial, ref properties, true, false))
            {
                return properties.COMPort;
            }
            return string.Empty;
        }

        /// <summary>
        /// Finds a target device by vid and pid
        /// </summary>
        /// <returns>
        /// Returns a class containing two values, for the comms port and the
        ///  device serial number
        /// </returns>
        public DeviceEventArgs FindCommsModule(uint VID, uint PID)
        {
            USBClass.DeviceProperties properties = default(USBClass.DeviceProperties);
            if (USBClass.GetUSBDevice(VID, PID, ref properties, true, false))
            {
                // find a matching device serial
                if (properties.DeviceInstancePath.Contains(VID.ToString("X4"))
                    && properties.DeviceInstancePath.Contains(PID.ToString("X4")))
                {
                    // found a device, store values and return them
                    string[] id = properties.DeviceInstancePath.Split('\\');
                    if (id.Any())
                    {
                        string deviceSerial = id.Last();
                        return new DeviceEventArgs { DeviceSerial = deviceSerial, CommsPort = properties.COMPort };
                    }
                }
            }

            return null;
        }

        public static IEnumerable<DeviceEventArgs> FindCommsModules(uint vid, uint pid)
        {
            List<DeviceEventArgs> results = new List<DeviceEventArgs>();
            var devices = USBClass.GetUSBDevices(vid, pid, true, false);
            string vidString = vid.ToString("X4");
            string pidString = pid.ToString("X4");

            if (devices.Count() > 0)
            {
                // match devices with appropriate vid and pid
                foreach (USBClass.DeviceProperties properties in devices)
                {
                    if (properties.DeviceInstancePath.Contains(vidString)
                        && properties.DeviceInstancePath.Contains(pidString))
                    {
                        // found a device, store values and return them
                        string[] id = properties.DeviceInstancePath.Split('\\');
                        if (id.Any())
                        {
                            string deviceSerial = id.Last();
                            results.Add(new DeviceEventArgs { DeviceSerial = deviceSerial, CommsPort = properties.COMPort });
                        }
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Event handler for USB device attached. This is called when a USB device is bound
        ///  so we can tell if it was a comms device
        /// </summary>
        public static void UsbComPort_USBDeviceAttached(object sender, USBClass.USBDeviceEventArgs e)
        {
            var nameParts = e.DeviceName.Split('#');
            if (nameParts.Length > 2)
            {
                // find the serial of the module 
                string deviceSerial = nameParts[2];

                // forward the event
                USBDeviceAttached?.Invoke(null, new DeviceEventArgs { DeviceSerial = deviceSerial });
            }
        }

        public static void UsbComPort_USBDeviceRemoved(object sender, USBClass.USBDeviceEventArgs e)
        {
            var nameParts = e.DeviceName.Split('#');
            if (nameParts.Length > 2)
            {
                // find the serial of the module 
                string deviceSerial = nameParts[2];
                USBDeviceRemoved?.Invoke(null, new DeviceEventArgs { DeviceSerial = deviceSerial });
            }
        }
    }
}
