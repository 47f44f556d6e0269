/*
 * Wraps an ICommsDevice and sends text commands to the instrument. Each send gets up to three
 * attempts, and a successful reply is parsed back into the command object. When all attempts fail,
 * the class checks whether the device's serial still maps to a COM port to tell a timeout apart
 * from a disconnection. Sends and closing lock on the same comms device object, so calls on one
 * instance run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Valmebex.CommsObserver;
using Valmebex.Phocus.PhocusCore.Commands;
using Valmebex.Phocus.PhocusCore.Exceptions;
using Valmebex.Utilities;

namespace Valmebex.SydeRex.Application
{
    /// <summary>
    /// Represents a connected Industrial Hardware SydeRex Pro.
    /// </summary>
    public class PhocusDevice
    {
        const string TAG = "Phocus Device";

        /// <summary>
        /// Number of send attempts per command. Each failed attempt is followed by a one-second
        /// pause, so a command that keeps failing blocks for at least three seconds.
        /// </summary>
        const int MAX_RETRIES = 3;

        //VID and PID of the device
        internal const uint PHOCUS3_VID = 0x16C0;
        /// <summary>
        /// Used together with the device serial when looking up the COM port in IsDeviceConnected.
        /// </summary>
        internal const uint PHOCUS3_PID = 0x0433;

        //The comms device.
        private ICommsDevice m_Device;

        //Unique Id used for cancellation tokens.
        private static uint total = 0;

        /// <summary>
        /// Gets the current connection status.
        /// </summary>
        public bool HasConnection
        {
            // Unless there is no comms device, every read performs a fresh COM port lookup.
            get { return m_Device != null && IsDeviceConnected(); }
        }

        /// <summary>
        /// Gets the serial Number of the connected device.
        /// </summary>
        public string DeviceSerial { get; private set; }

        /// <summary>
        /// Gets a ReaderWriter Lock for controlling resource consumption of the device.
        /// </summary>
        public ReaderWriterLockSlim DeviceLock { get; set; }

        /// <summary>
        /// Initialises a new connection to a PhocusPro device.
        /// </summary>
        /// <param name="commsDevice">The instance of the underlying comms device.</param>
        public PhocusDevice(ICommsDevice commsDevice)
        {
            DeviceLock = new ReaderWriterLockSlim();
            m_Device = commsDevice;
            DeviceSerial = commsDevice.DeviceSerial;
        }


        /// <summary>
        /// Queries the attached PhocusPro device for the state the given command.
        /// </summary>
        /// <param name="command">The command to query.</param>
        /// <returns>The result of the query.</returns>
        public CommsResult QueryCommand(PhocusCommand command)
        {
            // Queries send the symbol-only form of the command, with parsed values committed as
            // usual.
            return SendCommand(command, PhocusCommand.CommandFormat.CommandWithSymbolOnly);
        }

        /// <summary>
        /// Sends a command to the attached <see cref="PhocusPro"/> device.
        /// </summary>
        /// <param name="command">The command to be sent.</param>
        /// <param name="format">The format in which the command will be sent.</param>
        /// <param name="commitParsedValues">Whether to commit parsed values to this instance of the command.</param>
        /// <returns>The parsed result of the command.</returns>
        public CommsResult SendCommand(PhocusCommand command, PhocusCommand.CommandFormat format = PhocusCommand.CommandFormat.CommandWithValue, bool commitParsedValues = true)
        {
            Console.WriteLine(command.ToString());
            // Locking on m_Device keeps SendCommand and CloseConnection from overlapping for the
            // same comms device.
            lock (m_Device)
            {
                CommsResult result = new CommsResult();
                try
                {
                    if (command == null) throw new ArgumentNullException(nameof(command));
                    int attempts = 0;
                    var cmdText = command.ToString(format);
                    // The loop stops at the first success. After three failures, attempts ends at
                    // 3.
                    for (attempts = 0; attempts < MAX_RETRIES; attempts++)
                    {
                        var source = new CancellationTokenSource();
                        var token = source.Token;

                        if (command is BufferCommand)
                        {
                            var bufCom = ((BufferCommand)command);
                            // Buffer commands pass 3200 and their whole buffer container, from
                            // index 0 to its Count, to the comms device.
                            result = m_Device.ExecuteCommand(cmdText, CommsModule.DEFAULT_TIMEOUT_MS, bufCom.BufferContainer, 0, bufCom.BufferContainer.Count());
                        }
                        else result = m_Device.ExecuteCommand(cmdText);

                        if (result.Success)
                        {
                            // The reply is parsed into the command before the loop exits. The
                            // commit flag decides whether the parsed values are stored in the
                            // command.
                            command.Parse(result.ResultData, commitParsedValues);
                            break;
                        }
                        // The pause also runs after the final failed attempt.
                        Thread.Sleep(1000);
                    }

                    // The mask 253 clears only the bit worth 2, so this branch is taken only when
                    // result_code has that bit set. For example, code 6 gives 6 & 253 = 4, which
                    // differs from 6, so it is an error. Code 5 gives 5, which is unchanged, so it
                    // passes.
                    if (((int)result.result_code & 253) != (int)result.result_code)
                    {
                        // A device that still enumerates is treated as timed out, otherwise as
                        // disconnected.
                        if (HasConnection)
                        {
                            throw new PhocusCommandException("Timed out.", new TimeoutException(string.Format("Command send timed out ({0}) with {1} retries.", CommsModule.DEFAULT_TIMEOUT_MS, attempts)));
                        }
                        throw new DisconnectedException(this);
                    }

                    // Changes are accepted only when no exception was raised above.
                    if (commitParsedValues) command.AcceptChanges();
                }
                catch
                {
                    // Every exception, including the timeout and DisconnectedException thrown
                    // above, ends here. Callers therefore never see them; they receive a result
                    // with result_code set to unknown_error.
                    result.result_code = ResultCodes.unknown_error;
                }
                return result;
            }
        }

        /// <summary>
        /// Sends a group of commands to the attached <see cref="PhocusPro"/> device.
        /// </summary>
        /// <param name="commandsToSend">The commands to send to the device.</param>
        /// <param name="format">The format in which the commands will be sent.</param>
        /// <returns>A collection containing the parsed results of the commands.</returns>
        public IEnumerable<CommsResult> SendCommands(IEnumerable<PhocusCommand> commandsToSend, PhocusCommand.CommandFormat format = PhocusCommand.CommandFormat.CommandWithValue)
        {
            // ToArray sends every command right away, in input order, and returns one result per
            // command. A failed command does not stop the ones after it.
            return commandsToSend.Select(p => SendCommand(p, format)).ToArray();
        }

        /// <summary>
        /// Checks whether the connected <see cref="PhocusPro"/> device is physically present.
        /// </summary>
        /// <returns>True if device is still present; otherwise false.</returns>
        public bool IsDeviceConnected()
        {
            // The lookup uses the VID, the PID and the serial reported by the comms device.
            var value = CommsAdaptor.FindComPortBySerial(PHOCUS3_VID, PHOCUS3_PID, m_Device.DeviceSerial);
            // Reports the device as absent only when the lookup returns an empty string.
            return !string.Empty.Equals(value);
        }

        /// <summary>
        /// Requests that this connection to the device is no longer needed.
        /// </summary>
        public void CloseConnection()
        {
            lock (m_Device)
            {
                // Closing waits for any command in progress, because it takes the same lock.
                m_Device.CloseCOM();
            }
        }
    }
}
