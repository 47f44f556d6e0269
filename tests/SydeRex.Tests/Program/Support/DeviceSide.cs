using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using GeneralSettings;
using SydeRex.Tests.Support;
using Valmebex.SydeRex.Application;
using Valmebex.SydeRex.SydeRexDatabase;

namespace SydeRex.Tests.Program.Support
{
    // The device side of a job test, started as the program meets it: a fresh data folder, a socat pty pair for each device with the
    // device stand-in (stubs/DeviceSimulator) on one end loaded from a data file under Program/Data (device.txt is the stand-in's sample), the USB stand-in
    // naming the other end, and Device.Manager started on it. Without a data file only the data folder is made.
    public sealed class DeviceSide : IDisposable
    {
        public string DataFolder { get; }
        readonly List<PtyPair> ptys = new List<PtyPair>();
        readonly List<Process> simulators = new List<Process>();
        readonly string previousDevices = Environment.GetEnvironmentVariable("SYDEREX_USB_DEVICES");

        // One comms device per data file, plugged in together with the serials SIM00001, SIM00002, ...
        public DeviceSide(params string[] dataFiles)
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "syderex-job-" + Guid.NewGuid().ToString("N"));
            DbAdapter.SetDataPath(DataFolder);
            if (dataFiles.Length == 0) return;
            string bin = Path.GetDirectoryName(typeof(DeviceSide).Assembly.Location);
            var plugged = new List<string>();
            foreach (string dataFile in dataFiles)
            {
                string copy = Path.Combine(DataFolder, plugged.Count + Path.GetFileName(dataFile));
                File.Copy(Path.Combine(bin, "Program", "Data", dataFile), copy);
                var pty = new PtyPair();
                ptys.Add(pty);
                var simulator = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(bin, "DeviceSimulator.exe")}\" \"{pty.DeviceEnd}\" \"{copy}\"")
                { UseShellExecute = false, RedirectStandardOutput = true });
                simulator.BeginOutputReadLine();
                simulators.Add(simulator);
                plugged.Add(pty.ProgramEnd + "=SIM0000" + (plugged.Count + 1));
            }
            Environment.SetEnvironmentVariable("SYDEREX_USB_DEVICES", string.Join(";", plugged));
            Device.Manager.Start();
            Wait(() => Device.Manager.ConnectedDevices.Count() == dataFiles.Length, "the devices to connect");
        }

        public static void Wait(Func<bool> condition, string what, int timeoutMs = 60000)
        {
            var sw = Stopwatch.StartNew();
            while (!condition())
            {
                if (sw.ElapsedMilliseconds > timeoutMs) throw new TimeoutException("Waited in vain for " + what);
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            if (simulators.Count > 0)
            {
                Device.Manager.Stop(true);
                Wait(() => !Device.Manager.isDeviceConnected, "the device to go");
                Environment.SetEnvironmentVariable("SYDEREX_USB_DEVICES", previousDevices);
                foreach (var simulator in simulators)
                {
                    try { simulator.Kill(); } catch (InvalidOperationException) { }
                    simulator.Dispose();
                }
                ptys.ForEach(pty => pty.Dispose());
            }
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }
}
