using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace SydeRex.Tests.Support
{
    // A pseudo-terminal pair made by socat: the program opens ProgramEnd (SerialPort, needs LD_PRELOAD=stubs/bin/ptyshim.so),
    // the device side serves DeviceEnd. Dispose kills socat and removes the folder of the links.
    public sealed class PtyPair : IDisposable
    {
        readonly Process socat;
        readonly StringBuilder log = new StringBuilder();
        public string Folder { get; }
        public string ProgramEnd { get; }
        public string DeviceEnd { get; }

        public PtyPair()
        {
            Folder = Path.Combine(Path.GetTempPath(), "syderex-pty-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            ProgramEnd = Path.Combine(Folder, "A");
            DeviceEnd = Path.Combine(Folder, "B");
            var info = new ProcessStartInfo("socat", $"-d -d pty,raw,echo=0,link={ProgramEnd} pty,raw,echo=0,link={DeviceEnd}")
            { UseShellExecute = false, RedirectStandardError = true };
            socat = Process.Start(info);
            socat.ErrorDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
            socat.BeginErrorReadLine();
            var sw = Stopwatch.StartNew();
            while (!(File.Exists(ProgramEnd) && File.Exists(DeviceEnd)))
            {
                if (socat.HasExited || sw.ElapsedMilliseconds > 5000)
                {
                    Dispose();
                    lock (log) throw new InvalidOperationException("socat made no pty pair: " + log);
                }
                Thread.Sleep(20);
            }
        }

        // The device end as a SerialPort (reads bounded by ReadTimeout). A read-write FileStream on a pty does not do under Mono:
        // it writes bytes it has read back out when it turns from reading to writing.
        public SerialPort OpenDeviceEnd(int readTimeoutMs = 5000)
        {
            var port = new SerialPort(DeviceEnd, 19200, Parity.None, 8, StopBits.One) { ReadTimeout = readTimeoutMs };
            port.Open();
            return port;
        }

        public void Dispose()
        {
            try { if (!socat.HasExited) { socat.Kill(); socat.WaitForExit(2000); } } catch (InvalidOperationException) { }
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
