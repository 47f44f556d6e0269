// Stands in for the comms device (USB virtual COM port) and the loggers it reaches by radio:
// serves the device end of a pseudo-terminal pair. Usage: mono DeviceSimulator.exe <port-path> <data-file>
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace DeviceSimulator
{
    public static class Program
    {
        // Bytes a buffer request (`~`) waits for before it takes the buffer as complete.
        private const int BUFFER_IDLE_MS = 250;

        private static readonly BlockingCollection<int> s_Input = new BlockingCollection<int>();
        private static FileStream s_Out;

        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: mono DeviceSimulator.exe <port-path> <data-file>");
                return 2;
            }
            var simulator = new Simulator(DataFile.Load(args[1]), RequestBuffer);
            var input = new FileStream(args[0], FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            s_Out = new FileStream(args[0], FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            new Thread(() => ReadPort(input)) { IsBackground = true }.Start();
            Console.WriteLine("device simulator serving " + args[0]);

            var line = new StringBuilder();
            while (true)
            {
                int b = s_Input.Take();
                if (b < 0)
                {
                    return 0;
                }
                if (b != '\r')
                {
                    if (b != '\n') line.Append((char)b);
                    continue;
                }
                string request = line.ToString().Trim();
                line.Clear();
                if (request.Length == 0)
                {
                    continue;
                }
                List<string> reply = simulator.Handle(request);
                Console.WriteLine("{0} -> {1}", request, reply[reply.Count - 1]);
                foreach (string l in reply)
                {
                    Write(l);
                }
            }
        }

        private static void ReadPort(Stream input)
        {
            var buffer = new byte[512];
            int n;
            while ((n = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                for (int i = 0; i < n; i++) s_Input.Add(buffer[i]);
            }
            s_Input.Add(-1);
        }

        private static void Write(string line)
        {
            byte[] bytes = Encoding.GetEncoding(28591).GetBytes(line + "\r\n");
            s_Out.Write(bytes, 0, bytes.Length);
            s_Out.Flush();
        }

        // Answers `~` and takes the bytes that follow until the line falls quiet (or a NUL).
        private static byte[] RequestBuffer()
        {
            Write("~");
            var bytes = new List<byte>();
            int b;
            while (s_Input.TryTake(out b, BUFFER_IDLE_MS) && b > 0)
            {
                bytes.Add((byte)b);
            }
            return bytes.ToArray();
        }
    }
}
