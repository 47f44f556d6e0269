using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;

namespace Valmebex.CommsObserver
{
    // Blocking comms module. Contains the dictionary of product ids
    public class CommsModule : ICommsDevice
    {
        ///<summary>
        /// Dictionary of device types - We could pick these up from USB but exclude for now
        /// </summary>
        public static readonly Dictionary<uint, string> ProductID_dict = new Dictionary<uint, string>
		{
            {0x000, "Unconfigured"},
            {0x101, "ISM Logger"},
            {0x102, "IR Logger"},
            {0x103, "HomeRider Logger"},
            {0x201, "SMS Logger"},
            {0x301, "ISM Comms Device"},
            {0x501, "ISM Logger Testbox"},
            {0x502, "IR Logger Testbox"},
            {0x503, "HomeRider Logger Testbox"},
            {0x504, "ISM Comms Device Testbox"},
            {0x505, "SMS Logger Testbox"}
		};

        // Serial port used to talk to the device
        private SafeSerialPort comport;

        // Strings to store com port name and device serial number
        private string com_port_name = string.Empty;
        private string com_port_serial = string.Empty;

        // Strings to store com port name and device serial number
        public string DeviceSerial { get => com_port_serial; set => com_port_serial = value; }
        public string DeviceCommsPort { get => com_port_name; set => com_port_name = value; }

        // Constructor
        public CommsModule(string comPort, string deviceSerial)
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
            comport = new SafeSerialPort(com_port_name, 19200, Parity.None, 8, StopBits.One);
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

        // FUNCTION 'Is Open'
        public bool IsOpen()
        {   // Return whether or not comport is open (including if it is fully initialised)
            return (comport != null && comport.IsOpen);
        }

        public CommsResult ExecuteCommandWithRetries(string command, int timeout_ms)
        {
            return ExecuteCommandWithRetries(command, timeout_ms, null, 0, 0);
        }

        /// <summary>
        /// This function just retries a command several times if it fails to get a response.
        /// </summary>
        public CommsResult ExecuteCommandWithRetries(string command, int timeout_ms, byte[] buffer, int buffer_offset, int buffer_count)
        {
            CommsResult result = new CommsResult();
            for (int x = 0; x < 3; x++)
            {
                result = ExecuteCommand(command, timeout_ms, buffer, buffer_offset, buffer_count);
                if (result.result_code == ResultCodes.OK)
                {
                    break;
                }
            }
            return result;
        }

        // FUNCTION 'Execute Command'
        public CommsResult ExecuteCommand(string command)
        {
            return ExecuteCommand(command, DEFAULT_TIMEOUT_MS, null, 0, 0);
        }

        public const int DEFAULT_TIMEOUT_MS = 3200;
        public CommsResult ExecuteCommand(string command, int timeout_ms)
        {
            return ExecuteCommand(command, timeout_ms, null, 0, 0);
        }

        // FUNCTION 'Execute Command with Binary Trailer'
        public const int DF_PAGE_SIZE = 264;			// number of data bytes in one DataFlash page
        public CommsResult ExecuteCommand(string command, int timeout_ms,
                                                byte[] buffer,
                                                int buffer_offset,
                                                int buffer_count)
        // INPUTS: 'command' - the command string to be sent
        //         'buffer' - a byte array where a data buffer might exist, sent when the device asks for data, can be null
        //         'buffer_offset', 'buffer_count' - where the data starts in the buffer and how many bytes to send
        // OUTPUTS: RETURN - 'CommsResult' -
        //               'CommsResult.result_code' - a value indicating the result code returned by the comms device over the comms link
        //               'CommsResult.result_line' - the status line returned by the device
        //               'CommsResult.line' - the lines returned by the device
        //               'CommsResult.parameter', 'CommsResult.data', 'CommsResult.ResultData' - the parameters and their values

        // NOTES: none
        {
            //============================= INITIALISE VARIABLES ==========================
            string line = "";                    // declare a string for the lines of the response we read from the comms device - used as a temporary 
                                                 //   variable as we assemble the response lines

            int response_lines = 0;               // number of times we read a response line

            Stopwatch sw = new Stopwatch();			// Make a stopwatch to time device responses

            // Create a CommsResult
            CommsResult result = new CommsResult();



            // COM Port Open ?
            if ((comport == null) || (comport.IsOpen == false))
            {
                if (OpenCOM() == false)
                {
                    result.result_code = ResultCodes.PC_COMMS_NOT_FOUND;
                    return (result);
                }
            }


            // Ensure there are no responses buffered up - flush the serial buffer in the PC comms driver
            comport.ReadTimeout = timeout_ms;
            if (comport.BytesToRead > 0)
            {
                comport.DiscardInBuffer();
            }


            // SEND COMMAND
            comport.Write(command + "\r");
            sw.Restart();       // Start the response timer


            //==========================  RESPONSE RECEIPTS  =================================
            result.line.Add(line.Trim());	// Store the first line in an array for parsing

            do
            {
                // READ RESPONSE LINE

                try
                {
                    line = comport.ReadLine();
                }
                catch (Exception)
                {
                    return new CommsResult { result_code = ResultCodes.COM_TIMEOUT };
                }


                line = line.Trim();
                if (line.Length > 0)
                {
                    result.line.Add(line);

                    // READ --> RESPONSE EQUALS '~' (!!GET WAITNG FOR DATA RESPONSE)
                    if (line.StartsWith("~"))
                    {
                        if (buffer != null)
                        {
                            // send all the bytes in this little chunk of firmware
                            while (buffer_count > 32)
                            {
                                comport.Write(buffer, buffer_offset, 32);
                                buffer_offset += 32;
                                buffer_count -= 32;
                            }

                            if (buffer_count > 16)
                            {
                                comport.Write(buffer, buffer_offset, 16);
                                buffer_offset += 16;
                                buffer_count -= 16;
                            }

                            while (buffer_count > 0)
                            {
                                comport.Write(buffer, buffer_offset, 1);
                                buffer_offset += 1;
                                buffer_count -= 1;
                            }
                        }
                        else
                        {
                            // no buffer: break out, return 'waiting for data'
                            result.result_code = ResultCodes.WAITING_FOR_DATA;
                            return (result);
                        }
                    }

                    // READ --> RESPONSE EQUALS '!' (!!RESPONSE HAS AUDIO RESPONSE CODE FOR SPEAAKER AND LED) 
                    if (line.StartsWith("!"))
                    {
                        // audio codes are directly available to app and don't need to be regex parsed
                        const string AUDIO = "AUDIO";
                        result.parameter.Add(AUDIO);
                        result.data.Add(line);
                        if (!result.ResultData.ContainsKey(AUDIO))
                        {
                            result.ResultData.Add(AUDIO, line);
                        }
                    }

                    // READ --> RESPONSE GIVES STATUS CODE '*' (!!SO GET THE STATUS CODE)
                    if (line.StartsWith("*"))
                    {
                        int int_result_code;
                        string code = line.Substring(1).TrimStart();   // '*200 OK' or '* 200 OK'
                        if (code.Length < 3 || !int.TryParse(code.Substring(0, 3), out int_result_code))
                        {
                            result.result_code = ResultCodes.PC_UNKNOWN_RESULT_CODE;
                        }
                        else
                        {
                            result.result_line = line;
                            result.result_code = (ResultCodes)int_result_code;
                        }
                        return (result);					// break out, we're done - no more data is returned	
                    }

                    // READ --> LINE IS NOT AN ESCAPE CHR (THUS NO FURTHER DATA EXPECTED) AND DOES NOT HAVE A STATUS CODE AND CONTAINS A ':' (!!THUS DATA LINE, NOT A COMMAND)
                    if (!line.StartsWith("%") &&
                            !line.StartsWith("*") &&
                            line.Contains(@":"))
                    {

                        // name is the part of the string before the :
                        string param_name = line.Substring(0, line.IndexOf(':')).Trim().ToUpper();
                        result.parameter.Add(line.Substring(0, line.IndexOf(':')));

                        // data is the rest after the :
                        string param_data = line.Substring(line.IndexOf(':') + 1).Trim();
                        result.data.Add(line.Substring(line.IndexOf(':') + 1).Trim());

                        // Add to dictionary
                        // Duplicate keys are allowed in the response (duplicates ignored)
                        if (!result.ResultData.ContainsKey(param_name))
                        {
                            result.ResultData.Add(param_name, param_data);
                        }
                        else
                        {
                            Console.WriteLine(String.Format("Key already exists - {0}", param_name));
                        }
                    }

                    response_lines++;

                    // Check for a stuck comms port - break out if > 120 responses read
                    if (response_lines > 120)
                    {
                        break;
                    }
                }
            }
            while (!line.StartsWith("*"));              // keep going 'while' we're not returned to the command prompt, BUT BREAK OUT IF THE COMMS DEVICE DOESN'T
                                                        //   RESPOND QUICKLY ENOUGH 


            result.result_code = ResultCodes.PC_MALFORMED_RESPONSE;
            return (result);
        }


    }
    class SafeSerialPort : SerialPort
    {
        System.IO.Stream theBaseStream;

        // CTOR
        public SafeSerialPort(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits) :
            base(portName, baudRate, parity, dataBits, stopBits)
        {

        }

        public new void Open()
        {
            if (!this.IsOpen)
            {
                base.Open();
                System.GC.SuppressFinalize(BaseStream);
            }
        }

        public new void Close()
        {
            if (this.IsOpen)
            {
                System.GC.ReRegisterForFinalize(BaseStream);
                base.Close();
            }
        }

        public new void Dispose()
        {
            Dispose(true);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                base.Dispose(disposing);
            }
            catch (Exception) { }
        }
    }

}
