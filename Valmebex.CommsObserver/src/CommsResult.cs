using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Valmebex.CommsObserver
{
    public class CommsResult : ICommsResult
    {
        /// <summary>
        /// Static regex that extracts the status code from *
        /// </summary>
        private static Regex statusCodeRegex = new Regex(@"\* *(?<code>\d+)(?<message>.*)");


        /// <summary>
        /// This dictionary shows a descriptive string (index) as to what the original returned
        ///  integer code actually was (value).
        /// </summary>
        /// <remarks>
        /// This can be used to nice a nice and readable output where you'd normally get a string
        ///  containing a number that means nothing. 
        /// 
        /// Check the values by calling the function <i>result_code</i>
        /// 
        /// Codes are (decimal):
        /// * 0: 'undefined error'
        /// * 200: 'OK'
        /// * 201: 'syntax error'
        /// * 202: 'overflow error'
        /// * 203: 'failure'
        /// * 204: 'parameter omitted'
        /// * 205: 'parameter bad'
        /// * 206: 'timeout'
        /// * 207: 'exit'
        /// * 208: 'waiting for data'
        /// * 213: 'no log'
        /// * 210: 'not supported'
        /// * 211: 'unkown command'
        /// * 212: 'terminal timeout'
        /// * 100: 'COM bad CRC'
        /// * 101: 'COM unknown command'
        /// * 102: 'COM bad length'
        /// * 103: 'COM timeout'
        /// * 104: 'COM bad data'
        /// * 105: 'COM command failed'
        /// * 106: 'COM not allowed'
        /// * 107: 'COM bad response'
        /// * 108: 'COM not supported'
        /// * 109: 'COM no log'
        /// * 150: 'RX bad CRC'
        /// * 151: 'RX unknown response'
        /// * 152: 'RX bad length'
        /// * 153: 'RX timeout'
        /// * 154: 'RX bad data'
        /// * 155: 'RX wakeup failed'
        /// * 994: 'PC malformed response'
        /// * 995: 'PC unknown result code'
        /// * 996: 'PC Comms Device not responding'
        /// * 997: 'PC Comms Device not found'
        /// * 998: 'PC user cancelled'
        /// * 999: 'PC other error'
        /// </remarks>
        public static readonly Dictionary<uint, string> ResultCode_dict = new Dictionary<uint, string>
        {
            /// * 0: 'undefined error'
            { 0, "undefined error" },
            /// * 200: 'OK'
            { 200, "OK" },
            /// * 201: 'syntax error'
            { 201, "syntax error" },
            /// * 202: 'overflow error'
            { 202, "overflow error" },
            /// * 203: 'failure'
            { 203, "failure" },
            /// * 204: 'parameter omitted'
            { 204, "parameter omitted" },
            /// * 205: 'parameter bad'
            { 205, "parameter bad" },
            /// * 206: 'timeout'
            { 206, "timeout" },
            /// * 207: 'exit'
            { 207, "exit" },
            /// * 208: 'waiting for data'
            { 208, "waiting for data" },
            /// * 213: 'no log'
            { 213, "no log" },
            /// * 210: 'not supported'
            { 210, "not supported" },
            /// * 211: 'unkown command'
            { 211, "unkown command" },
            /// * 212: 'terminal timeout'
            { 212, "terminal timeout" },
            /// * 100: 'COM bad CRC'
            { 100, "COM bad CRC" },
            /// * 101: 'COM unknown command'
            { 101, "COM unknown command" },
            /// * 102: 'COM bad length'
            { 102, "COM bad length" },
            /// * 103: 'COM timeout'
            { 103, "COM timeout" },
            /// * 104: 'COM bad data'
            { 104, "COM bad data" },
            /// * 105: 'COM command failed'
            { 105, "COM command failed" },
            /// * 106: 'COM not allowed'
            { 106, "COM not allowed" },
            /// * 107: 'COM bad response'
            { 107, "COM bad response" },
            /// * 108: 'COM not supported'
            { 108, "COM not supported" },
            /// * 109: 'COM no log'
            { 109, "COM no log" },
            /// * 150: 'RX bad CRC'
            { 150, "RX bad CRC" },
            /// * 151: 'RX unknown response'
            { 151, "RX unknown response" },
            /// * 152: 'RX bad length'
            { 152, "RX bad length" },
            /// * 153: 'RX timeout'
            { 153, "RX timeout" },
            /// * 154: 'RX bad data'
            { 154, "RX bad data" },
            /// * 155: 'RX wakeup failed'
            { 155, "RX wakeup failed" },
            /// * 994: 'PC malformed response'
            { 994, "PC malformed response" },
            /// * 995: 'PC unknown result code'
            { 995, "PC unknown result code" },
            /// * 996: 'PC Comms Device not responding'
            { 996, "PC Comms Device not responding" },
            /// * 997: 'PC Comms Device not found'
            { 997, "PC Comms Device not found" },
            /// * 998: 'PC user cancelled'
            { 998, "PC user cancelled" },
            /// * 999: 'PC other error'
            { 999, "PC other error" }
        };

        /// <summary>
        /// Holds all the lines returned by the module, and the parameters and their values.
        /// </summary>
        public List<String> line;
        public List<String> parameter;
        public List<String> data;
        public Dictionary<string,string> ResultData { get; set; }

        /// <summary>
        /// This returns the code after the '*' at the start of the last message.
        /// </summary>
        public ResultCodes result_code;

        /// <summary>
        /// This returns the full message after the '*' at the start of the last message, ie:
        ///  '* 200 ok'.
        /// </summary>
        public string result_line;


        public bool Success { 
            get
            {
                return result_code == ResultCodes.OK;
            }   
        }

        /// <summary>
        /// Constructor creates three lists and a dictionary
        /// </summary>
        public CommsResult()
        {
            line = new List<string>();
            parameter = new List<string>();
            data = new List<string>();
            ResultData = new Dictionary<string, string>();
            result_code = ResultCodes.OK;
        }

        public void DisplayResult(IViewPort viewer)
        {   // Display result
            if (result_line == null)
            {
                result_line = ResultCode_dict[(uint)result_code];
            }
            if (viewer != null)
            {
                viewer.Show(string.Format("({0}) {1}", result_code.ToString(), result_line));
            }
        }

        /// <summary>
        /// Find a particular parameter, and return it's index in the parameter list (-1 if not found).
        /// Case insensitive.
        /// </summary>
        public int FindParam(string param)
        {   
            param = param.ToLower();
            if (parameter.Count() == 0)
            {
                return -1;
            }
            // Search the parameters list for the parameter
            for (int i = 0; i < parameter.Count(); i++)
            {
                if (param == parameter[i].ToLower())
                {
                    return i;
                }
            }
            return -1;
        }

        public string ResultDescription()
        {
            // codes of the device that the table does not hold (e.g. 220 unknown command) are described by their name
            string description;
            return ResultCode_dict.TryGetValue((uint)result_code, out description) ? description : result_code.ToString();
        }

        public bool Parse(string inputString)
        {
            if (string.IsNullOrWhiteSpace(inputString))
            {
                result_code = ResultCodes.PC_UNKNOWN_RESULT_CODE;
                return false;
            }

            var match = statusCodeRegex.Match(inputString);
            if (match.Success)
            {
                result_code = (ResultCodes)Enum.Parse(typeof(ResultCodes), match.Groups["code"].Value);
                line.Add(statusCodeRegex.Replace(inputString, ""));
                return true;
            }

            result_code = ResultCodes.PC_MALFORMED_RESPONSE;
            return false;
        }
    }



}
