/*
 * Drives CommsAdaptor through the SYDEREX_USB_DEVICES variable, whose "port=serial" entries list
 * the devices found. The test looks modules up by vendor and product id and by serial, then swaps
 * the list and sends the device-change message to check the attached and removed events. The
 * finally block removes the handlers and restores the variable so other tests in the collection
 * start clean.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valmebex.CommsObserver;
using Xunit;

namespace SydeRex.Tests.Comms
{
    // Tests that set SYDEREX_USB_DEVICES (the USB stand-in's device list) share this collection so they do not run at once.
    [Collection("SYDEREX_USB_DEVICES")]
    public class CommsAdaptorTests
    {
        [Fact]
        public void FindsTheListedCommsDevicesAndFollowsPlugAndUnplug()
        {
            const string Var = "SYDEREX_USB_DEVICES";
            var before = Environment.GetEnvironmentVariable(Var);
            var events = new List<string>();
            EventHandler<DeviceEventArgs> attached = (s, e) => events.Add("+" + e.DeviceSerial), removed = (s, e) => events.Add("-" + e.DeviceSerial);
            try
            {
                Environment.SetEnvironmentVariable(Var, "/tmp/syderex/ttyA=PX000123");
                var found = CommsAdaptor.FindCommsModules(0x16C0, 0x0433).ToList();
                Assert.Equal("PX000123", Assert.Single(found).DeviceSerial);
                Assert.Equal("/tmp/syderex/ttyA", found[0].CommsPort);
                Assert.Empty(CommsAdaptor.FindCommsModules(0x16C0, 0x0434));
                Assert.Equal("/tmp/syderex/ttyA", CommsAdaptor.FindComPortBySerial(0x16C0, 0x0433, "PX000123"));
                // An unknown serial yields an empty string, not null.
                Assert.Equal("", CommsAdaptor.FindComPortBySerial(0x16C0, 0x0433, "PX000999"));

                CommsAdaptor.USBDeviceAttached += attached;
                CommsAdaptor.USBDeviceRemoved += removed;
                Assert.True(CommsAdaptor.RegisterForDeviceChange(IntPtr.Zero));
                Environment.SetEnvironmentVariable(Var, "/tmp/syderex/ttyC=PX000777");
                // With the list replaced, this message is expected to raise the attach for
                // PX000777 before the removal of PX000123.
                CommsAdaptor.RegisterWindowsMessagesHandler(IntPtr.Zero, 0x219, IntPtr.Zero, IntPtr.Zero);
                Assert.Equal(new[] { "+PX000777", "-PX000123" }, events);
            }
            finally
            {
                CommsAdaptor.USBDeviceAttached -= attached;
                CommsAdaptor.USBDeviceRemoved -= removed;
                CommsAdaptor.ClearUSBHandlers();
                Environment.SetEnvironmentVariable(Var, before);
            }
        }
    }
}
