using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using GeneralSettings;
using SydeRex.Tests.Support;
using Valmebex.SydeRex.Application;
using Valmebex.SydeRex.SydeRexDatabase;

namespace SydeRex.Tests.Program.Support
{
    // The device side of a job test, started as the program meets it: a fresh data folder, a socat pty pair with the
    // device stand-in (stubs/DeviceSimulator) on one end loaded from a data file under Program/Data (device.txt is the stand-in's sample), the USB stand-in
    // naming the other end, and Device.Manager started on it. Without a data file only the data folder is made.
    public sealed class DeviceSide : IDisposable
    {
        public const string Serial = "SIM00001";
        public string DataFolder { get; }
        public string DataFile { get; }
        readonly PtyPair pty;
        readonly Process simulator;
        readonly string previousDevices = Environment.GetEnvironmentVariable("SYDEREX_USB_DEVICES");

        public DeviceSide(string dataFile = null)
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "syderex-job-" + Guid.NewGuid().ToString("N"));
            DbAdapter.SetDataPath(DataFolder);
            if (dataFile == null) return;
            string bin = Path.GetDirectoryName(typeof(DeviceSide).Assembly.Location);
            DataFile = Path.Combine(DataFolder, Path.GetFileName(dataFile));
            File.Copy(Path.Combine(bin, "Program", "Data", dataFile), DataFile);
            pty = new PtyPair();
            simulator = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(bin, "DeviceSimulator.exe")}\" \"{pty.DeviceEnd}\" \"{DataFile}\"")
            { UseShellExecute = false, RedirectStandardOutput = true });
            simulator.BeginOutputReadLine();
            Environment.SetEnvironmentVariable("SYDEREX_USB_DEVICES", pty.ProgramEnd + "=" + Serial);
            Device.Manager.Start();
            Wait(() => Device.Manager.isDeviceConnected, "the device to connect");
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
            if (simulator != null)
            {
                Device.Manager.Stop(true);
                Wait(() => !Device.Manager.isDeviceConnected, "the device to go");
                Environment.SetEnvironmentVariable("SYDEREX_USB_DEVICES", previousDevices);
                try { simulator.Kill(); } catch (InvalidOperationException) { }
                simulator.Dispose();
                pty.Dispose();
            }
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }
}
