using System;
using System.Collections.Generic;

namespace Valmebex.CommsObserver
{
    public interface ICommsDevice
    {
        string DeviceSerial { get; set; }
        string DeviceCommsPort { get; set; }

        bool OpenCOM();
        void CloseCOM();
        CommsResult ExecuteCommand(string command);
        CommsResult ExecuteCommand(string command, int timeout_ms, byte[] buffer, int buffer_offset, int buffer_count);
    }

    public interface IViewPort
    {
        void Show(string message);
    }

    interface ICommsResult
    {
        void DisplayResult(IViewPort viewer);
        int FindParam(string param);
        Dictionary<string, string> ResultData { get; set; }
        string ResultDescription();
        bool Success { get; }

        bool Parse(string inputString);
    }

    /// <summary>
    /// Result codes returned by the comms device over the comms interface, and codes raised on the PC side.
    /// </summary>
    public enum ResultCodes
    {
        /// <summary>
        /// Command handler of the device has generated an undefined error.
        /// </summary>
        UNDEFINED_ERROR = 0,
        /// <summary>
        /// Command handled successfully.
        /// </summary>
        OK = 200,
        /// <summary>
        /// 	Unknown command or missing command parameter.
        /// </summary>
        SYNTAX_ERROR = 201,
        /// <summary>
        /// 	Command line is too long (more than 80 chars).
        /// </summary>
        OVERFLOW_ERROR = 202,
        /// <summary>
        /// 	Command handler returned failure.
        /// </summary>
        FAILURE = 203,
        /// <summary>
        /// 	Command without mandatory parameter.
        /// </summary>
        PARAM_OMITTED = 204,
        /// <summary>
        /// 	Command with invalid parameter value.
        /// </summary>
        PARAM_BAD = 205,
        /// <summary>
        /// 	The command took too long time to complete.
        /// </summary>
        TIMEOUT = 210,
        /// <summary>
        /// 	Command handler returned data exit.
        /// </summary>
        EXIT = 211,
        /// <summary>
        /// 	The command caused a terminal emulation. Return this message for now.
        /// </summary>
        WAITING_FOR_DATA = 212,
        /// <summary>
        /// 	Request for log, when log is not present.
        /// </summary>
        NO_LOG = 213,
        /// <summary>
        /// 	Command attempt that is currently not supported.
        /// </summary>
        NOT_SUPPORTED = 214,
        /// <summary>
        /// 	Command not found.
        /// </summary>
        UNKNOWN_COMMAND = 220,
        /// <summary>
        /// 	Data not sent within time.
        /// </summary>
        TERMINAL_TIMEOUT = 221,
        /// <summary>
        /// 	Command was cancelled by final user
        /// </summary>
        USER_CANCELLED = 222,
        /// <summary>
        /// 	Memory device is full.
        /// </summary>
        MEMORY_FULL = 230,


        /// <summary>
        /// 	Bad CRC. The CRC in the response frame failed verification.
        /// </summary>
        COM_BAD_CRC = 100,
        /// <summary>
        /// 	Unknown command. The REQ command is not known by the remote device.
        /// </summary>
        COM_UNKNOWN_COMMAND = 101,
        /// <summary>
        /// 	Bad length. The length of the REQ frame did not match the command format.
        /// </summary>
        COM_BAD_LENGTH = 102,
        /// <summary>
        /// 	Timeout. The command took longer than expected and did not complete in time.
        /// </summary>
        COM_TIMEOUT = 103,
        /// <summary>
        /// 	Bad Data. The contents of the REQ frame did not match the command format.
        /// </summary>
        COM_BAD_DATA = 104,
        /// <summary>
        /// 	The command ended abnormally.
        /// </summary>
        COM_COMMAND_FAILED = 105,
        /// <summary>
        /// 	The command is not permitted.
        /// </summary>
        COM_NOT_ALLOWED = 106,
        /// <summary>
        /// 	The response was not expected.
        /// </summary>
        COM_BAD_RESPONSE = 107,
        /// <summary>
        /// 	The command is not supported
        /// </summary>
        COM_NOT_SUPPORTED = 108,
        /// <summary>
        /// 	No log available on the device.
        /// </summary>
        COM_NO_LOG = 109,


        /// <summary>
        /// 	The module cannot understand the command. Bad CRC in RX packet.
        /// </summary>
        RX_BAD_CRC = 150,
        /// <summary>
        /// 	The response was not expected.
        /// </summary>
        RX_UNKNOWN_RESPONSE = 151,
        /// <summary>
        /// 	Data length is wrong/incorrect for the command. Bad length in RX packet.
        /// </summary>
        RX_BAD_LENGTH = 152,
        /// <summary>
        /// 	The module timed out waiting for device response.
        /// </summary>
        RX_TIMEOUT = 153,
        /// <summary>
        /// 	Data field does not meet expectations for this command. Bad data in RX packet.
        /// </summary>
        RX_BAD_DATA = 154,
        /// <summary>
        /// 	Wakeup sequence failed
        /// </summary>
        RX_WAKEUP_FAILED = 155,



        /// <summary>
        /// 	Front edge event. This response code is sent in response to the STARTRQ request
        /// </summary>
        START_FRONT_EDGE = 300,
        /// <summary>
        /// 	Mom Press event - momentary press routed through OS. This response code is sent in response to the STARTRQ request
        /// </summary>
        START_MOM_PRESS = 301,
        /// <summary>
        /// 	Hold Down event - low time exceeded OS timeout. This response code is sent in response to the STARTRQ request
        /// </summary>
        START_HOLD_DOWN = 302,
        /// <summary>
        /// 	Release event - low time exceeded low time limit (when not started off OS timeout). This response code is sent in response to the STARTRQ request
        /// </summary>
        START_RELEASE = 303,
        /// <summary>
        /// 	Front edge event This response code is sent in response to the STOPRQ request
        /// </summary>
        STOP_FRONT_EDGE = 310,
        /// <summary>
        /// 	Mom Press event - momentary press routed through OS. This response code is sent in response to the STOPRQ request
        /// </summary>
        STOP_MOM_PRESS = 311,
        /// <summary>
        /// 	Hold Down event - low time exceeded OS timeout. This response code is sent in response to the STOPRQ request
        /// </summary>
        STOP_HOLD_DOWN = 312,
        /// <summary>
        /// 	Release event - low time exceeded low time limit (when not started off OS timeout). This response code is sent in response to the STOPRQ request
        /// </summary>
        STOP_RELEASE = 313,

        /// <summary>
        /// 	Unrecognised response.
        /// </summary>
        PC_MALFORMED_RESPONSE = 994,
        /// <summary>
        /// 	Unrecognised response code.
        /// </summary>
        PC_UNKNOWN_RESULT_CODE = 995,
        /// <summary>
        /// 	PC Comms Device is not responding.
        /// </summary>
        PC_COMMS_NOT_RESPONDING = 996,
        /// <summary>
        /// 	PC Comms Device is not attached.
        /// </summary>
        PC_COMMS_NOT_FOUND = 997,
        /// <summary>
        /// 	PC This command was cancelled by the user
        /// </summary>
        PC_USER_CANCELLED = 998,
        LOG_NEW_DATA = OK,
        LOG_END_DATA = NO_LOG,
        unknown_error = PC_FAILURE,
        /// <summary>
        /// 	PC Other (miscellaneous) fault.
        /// </summary>
        PC_FAILURE = 999
    }
}
