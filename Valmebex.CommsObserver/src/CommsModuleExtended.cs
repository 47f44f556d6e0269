using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Valmebex.CommsObserver
{
    // Comms module that talks to the device through asynchronous reads and writes

    public class CommsModuleExtended : ICommsDevice
    {
        /// <summary>
        /// Sets the default timeout in milliseconds for commands that do not specify a custom timeout value.
        /// This value specifically has been changed from the legacy value of 3200 to 2000.
        /// </summary>
        public const int DEFAULT_TIMEOUT_MS = 2000;

        // A complete status line ('*' at the start of a line, ended by a new line) ends the device's response
        private static readonly Regex statusLineRegex = new Regex(@"(^|\n)\*.*\n");
        
        // Serial port used to talk to the device
        private SerialPort comport;

        // Strings to store com port name and device serial number
        private string com_port_name = string.Empty;
        private string com_port_serial = string.Empty;

        // Strings to store com port name and device serial number
        public string DeviceSerial { get => com_port_serial; set => com_port_serial = value; }
        public string DeviceCommsPort { get => com_port_name; set => com_port_name = value; }

        // Constructor
        public CommsModuleExtended(string comPort, string deviceSerial)
        {
            com_port_name = comPort;
            DeviceSerial = deviceSerial;
        }

        // FUNCTION 'Open COM Port'
        public bool OpenCOM()
        {
            // If the com port name is empty, return
            if (com_port_name == string.Empty || com_port_name == null)
            {
                return false;
            }

            // Set up the comms port 
            comport = new SerialPort(com_port_name, 19200, Parity.None, 8, StopBits.One);
            // Set the read timeout to 500 ms
            comport.ReadTimeout = 500;

            try
            { // Open the comport
                comport.Open();
            }
            catch (Exception)
            { // Return false if it fails
                return false;
            }

            comport.DtrEnable = true;		/* wake host CPU */
            Thread.Sleep(10);				/* wait for host isr */
            comport.DtrEnable = false;
            comport.DiscardInBuffer();  /* flush any junk that may be in the buffer */

            return true;
        }

        // FUNCTION 'Close COM port'
        public void CloseCOM()
        {
            // If the comport is open, close it
            if (comport != null && comport.IsOpen)
            {
                comport.Close();
                com_port_name = string.Empty;
                com_port_serial = string.Empty;
            }
        }






        /// <summary>
        /// Executes a command asynchronously.
        /// </summary>
        /// <returns>CommsResult containing the result of the command.</returns>
        public async Task<CommsResult> ExecuteCommandAsync(string command)
        {
            return await ExecuteCommandAsync(command, DEFAULT_TIMEOUT_MS, null, 0, 0);
        }

        /// <summary>
        /// Executes a command asynchronously.
        /// </summary>
        /// <returns>CommsResult containing the result of the command.</returns>
        public async Task<CommsResult> ExecuteCommandAsync(string command, int timeout_ms, byte[] buffer, int buffer_offset, int buffer_count)
        {
            Stopwatch watch = new Stopwatch();
            CommsResult res = new CommsResult();

            // COM Port Open ?
            if ((comport == null) || (comport.IsOpen == false))
            {
                if (OpenCOM() == false)
                {
                    res.result_code = ResultCodes.PC_COMMS_NOT_FOUND;
                    return res;
                }
            }


            comport.ReadTimeout = timeout_ms;
            byte[] request = Encoding.ASCII.GetBytes(command + '\r');

            if (buffer != null)
            {
                request = request.Concat(buffer.Skip(buffer_offset).Take(buffer_count)).ToArray();
            }

            await WriteRequestAsync(request, 0, request.Length);
            watch.Restart();
            string readString;
            try
            {
                readString = await ReadResponseAsync();
            }
            catch (TimeoutException)
            {
                return new CommsResult { result_code = ResultCodes.COM_TIMEOUT };
            }

            readString = readString.Replace(command, "");
            readString = readString.Trim('>');

            res.Parse (readString.Trim(Environment.NewLine.ToCharArray()));
            return res;
        }

        public async Task<string> ReadResponseAsync()
        {
            // read data from device until its status line has come, wait an await before returning
            // (each read throws TimeoutException when nothing comes within ReadTimeout)
            int buffer_length = 1024 * 64;
            byte[] readBuffer = new byte[buffer_length];
            int bytesRead = 0;
            do
            {
                int offset = bytesRead;
                bytesRead += await Task.Run(() => comport.Read(readBuffer, offset, readBuffer.Length - offset));
            }
            while (bytesRead < buffer_length && !statusLineRegex.IsMatch(Encoding.ASCII.GetString(readBuffer, 0, bytesRead)));
            byte[] data = new byte[bytesRead];
            Buffer.BlockCopy(readBuffer, 0, data, 0, bytesRead);
            return Encoding.ASCII.GetString(data);
        }

        public async Task WriteRequestAsync(byte[] buffer, int buffer_offset, int buffer_count)
        {
            // write to device, wait an await before returning
            await comport.BaseStream.WriteAsync(buffer, buffer_offset, buffer_count);
        }




        // Original function, which blocks
        // Wrapper for the new async function, run on the thread pool so that its awaits do not wait for the blocked caller's thread
        public CommsResult ExecuteCommand(string command)
        {
            Task<CommsResult> task = Task.Run(() => ExecuteCommandAsync(command));
            task.Wait();
            return task.Result;
        }

        // Original function, which blocks
        // Wrapper for the new async function, run on the thread pool so that its awaits do not wait for the blocked caller's thread
        public CommsResult ExecuteCommand(string command, int timeout_ms, byte[] buffer, int buffer_offset, int buffer_count)
        {
            Task<CommsResult> task = Task.Run(() => ExecuteCommandAsync(command, timeout_ms, buffer, buffer_offset, buffer_count));
            task.Wait();
            return task.Result;
        }



    }
}
