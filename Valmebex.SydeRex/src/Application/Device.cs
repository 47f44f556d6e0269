/*
 * Drives one or more USB-attached communication units through serial commands. It tracks which
 * units are plugged in, reads recorded data and sound files from them and from loggers they target
 * by serial number, stores that data in the database, and writes product, schedule, modem and
 * script settings back. The public static entry points walk the snapshot from
 * Manager.ConnectedDevices, and most of them hold a unit's DeviceLock write lock while sending a
 * command sequence. They share the static flag m_IsRunningReadback: long loops stop when it drops,
 * CancelReadback clears it, and ConfigureCommsDevices sends nothing unless it is set. Record sets
 * from readback go to Save on background tasks, and m_DatabaseLock runs those saves one at a time,
 * while the singleton instance keeps the device set current under a ReaderWriterLockSlim.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valmebex.CommsObserver;
using System.Threading.Tasks;
using System.Threading;
using System.Diagnostics;
using Valmebex.Data;
using Valmebex.Phocus.PhocusCore.Data;
using Valmebex.Phocus.PhocusCore.Fields;
using Valmebex.MVVM.Messaging;

namespace Valmebex.SydeRex.Application
{
    /// <summary>
    /// This class use to send and read command to the device
    /// </summary>
    public class Device
    {
        /// <summary>
        /// Device tag log.
        /// </summary>
        private const string TAG = "Device";

        /// <summary>
        /// The log entry created in each log file. Use this to find all related log entries
        /// </summary>
        public const string LOGGER_FAMILY = "Phocus 3";

        /// <summary>
        /// The instance
        /// </summary>
        private static Device m_Manager;

        /// <summary>
        /// The lock guarding creation of the instance
        /// </summary>
        private static object padlock = new object();

        /// <summary>
        /// The lock guarding database writes
        /// </summary>
        private static object m_DatabaseLock = new object();

        /// <summary>
        /// The result code of the last readback
        /// </summary>
        public static ResultCodes ReadBackResultsCode;

        /// <summary>
        /// Gets the singleton instance of the Device
        /// </summary>
        /// <returns></returns>
        public static Device Manager
        {
            get
            {
                // Double-checked creation: the outer null test skips the lock once the instance
                // exists, and the inner test stops a thread that waited on padlock from replacing
                // the instance another thread has just built.
                if (m_Manager == null)
                {
                    lock (padlock)
                    {
                        if (m_Manager == null)
                        {
                            m_Manager = new Device();
                        }
                    }
                }
                return m_Manager;
            }
        }

        /// <summary>
        /// Handles the Connected event of the m_Manager control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ConnectionArgs"/> instance containing the event data.</param>
        private static void m_Manager_Connected(object sender, ConnectionArgs e)
        {
            Mediator.PostMessage(MessageKeys.LoggerConnected, e);
        }

        /// <summary>
        /// Handles the Disconnected event of the m_Manager control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ConnectionArgs"/> instance containing the event data.</param>
        private static void m_Manager_Disconnected(object sender, ConnectionArgs e)
        {
            Mediator.PostMessage(MessageKeys.LoggerDisconnected, e);
        }

        /// <summary>
        /// Readbacks the device.
        /// </summary>
        /// <param name="connectedDevice">The connected device.</param>
        /// <param name="result">The result.</param>
        /// <param name="loggerSerials">The logger serials.</param>
        /// <param name="ReadbackSound">if set to <c>true</c> [readback sound].</param>
        public static void ReadbackDevice(PhocusDevice connectedDevice, ref Valmebex.Data.RoutineResult result,
            List<int> loggerSerials = null, bool ReadbackSound = false)
        {
            // The write lock is taken outside the try and released by the finally on every path,
            // so no other routine here can interleave commands on this unit while the readback
            // runs. The result is passed by ref and shared across units; later failures fold into
            // Success with &=, but the first step below assigns it outright.
            connectedDevice.DeviceLock.EnterWriteLock();

            // mode starts empty and is filled by the MODE? query further down; the finally sends
            // it back so the unit returns to the mode it was in before the switch to wired.
            var mode = new Phocus.PhocusCore.Commands.Mode();
            // Becomes true only when the unit's own readback and its sound download both succeed.
            // The finally uses it to decide whether auto-readback and the mode were changed and
            // need restoring, because they are only changed after both steps pass.
            var soundReadbackSuccess = false;

            try
            {
                // Runs the record read loop on the connected unit itself. This assigns Success
                // rather than combining it, so with several units the value left by an earlier
                // unit is replaced here.
                result.Success = ReadBack(connectedDevice);

                if (result.Success)
                {
                    // Sound files are fetched only after the record readback succeeded. A failure
                    // adds a message and leaves Success true, but it still keeps the per-logger
                    // stage below from running.
                    soundReadbackSuccess = ReadSoundFiles(connectedDevice);

                    if (!soundReadbackSuccess)
                    {
                        result.AddMessage(Properties.Resources.sDevice,
                            Properties.Resources.sSoundReadbackFailed);
                    }
                }

                //only proceed with the targeted readback succeeded, and sound files were downloaded (if any)
                if (result.Success && soundReadbackSuccess)
                {
                    // AUTOREADBACK=0;
                    connectedDevice.SendCommand(new Phocus.PhocusCore.Commands.CHG(0), Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);

                    // MODE?
                    connectedDevice.QueryCommand(mode);

                    // The unit is switched to wired mode for the targeted work; the mode read just
                    // above is what the finally puts back.
                    Phocus.PhocusCore.Commands.Mode modeWired = new Phocus.PhocusCore.Commands.Mode(Phocus.PhocusCore.Commands.ModeEnum.Wired);

                    connectedDevice.SendCommand(modeWired, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);

                    // result.Success is always true here because of the enclosing check, so only a
                    // null serial list leads to the "no data to readback" message. An empty list
                    // passes this test and the loop simply does nothing.
                    if (loggerSerials != null && result.Success)
                    {
                        foreach (int serial in loggerSerials)
                        {
                            // Cancellation is checked once per logger, before any command is sent
                            // to it; a logger whose sequence has started finishes that sequence.
                            if (!m_IsRunningReadback)
                            {
                                break;
                            }

                            var target = new Phocus.PhocusCore.Commands.Target(serial);

                            // recdl and cordl are queried later; recdl.Report is written to the
                            // readback log after the attempt even when the RecDL query failed.
                            var recdl = new Phocus.PhocusCore.Commands.RecDL();
                            var cordl = new Phocus.PhocusCore.Commands.Audio.CorDL("");

                            var targetResult = new CommsResult();

                            // Each logger has its own try, so an exception marks only that serial
                            // as not in range, clears Success and lets the loop continue with the
                            // next serial.
                            try
                            {
                                // RECC
                                connectedDevice.SendCommand(new Valmebex.Phocus.PhocusCore.Commands.RecClear(), Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);

                                // SDD
                                connectedDevice.SendCommand(new Valmebex.Phocus.PhocusCore.Commands.Audio.FSClear("/"), Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);

                                // TARG:
                                connectedDevice.SendCommand(target, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);

                                // AUTOWAKE=0
                                connectedDevice.SendCommand(new Phocus.PhocusCore.Commands.AutoWake(false), Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);

                                // STAYAWAKE
                                connectedDevice.SendCommand(new Phocus.PhocusCore.Commands.StayAwake(), Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);

                                // WAKEUP!
                                connectedDevice.SendCommand(new Phocus.PhocusCore.Commands.Wake(), Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);

                                // The LI query sent after the wake commands is the check that the
                                // targeted logger answers. If it fails, the logger is reported as
                                // not in range and no download is tried.
                                var li = new Phocus.PhocusCore.Commands.LI("");
                                var wakeup = connectedDevice.SendCommand(li, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);

                                if (wakeup.Success)
                                {
                                    connectedDevice.SendCommand(new Phocus.PhocusCore.Commands.StayAwake(), Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);

                                    // When the RecDL query succeeds, ReadBack(connectedDevice)
                                    // runs the same RecReset and RecRead loop on the unit again,
                                    // and its outcome is folded into Success.
                                    targetResult = connectedDevice.QueryCommand(recdl);

                                    if (targetResult.Success)
                                    {
                                        // &= keeps any earlier failure: true &= false gives false,
                                        // and false &= true stays false.
                                        result.Success &= ReadBack(connectedDevice);
                                    }
                                    else
                                    {
                                        // This message keys the serial in decimal, while the
                                        // not-in-range messages format it as hexadecimal with "X".
                                        // For example, serial 48879 appears as "48879" here and as
                                        // "BEEF" there.
                                        result.AddMessage((target.Serial).ToString(),
                                            Properties.Resources.sFailedToTarget);
                                        result.Success &= false;
                                    }

                                    // log the readback report
                                    Valmebex.Phocus.PhocusCore.ReadbackLog.LogMessage("READBACK: " + (target.Serial).ToString(), recdl.Report);

                                    // The sound pass repeats the wake and LI check. If the logger
                                    // does not answer this second time, no message is added and
                                    // Success is unchanged.
                                    if (ReadbackSound)
                                    {
                                        // WAKE: // target might have slept, so wake it up
                                        connectedDevice.SendCommand(new Phocus.PhocusCore.Commands.Wake(), Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);
                                        wakeup = connectedDevice.SendCommand(li, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);

                                        if (wakeup.Success)
                                        {
                                            connectedDevice.SendCommand(new Phocus.PhocusCore.Commands.StayAwake(), Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);

                                            // When the CorDL query succeeds, ReadSoundFiles runs
                                            // on the unit's file system again and its result is
                                            // folded into Success.
                                            targetResult = connectedDevice.QueryCommand(cordl);
                                            if (targetResult.Success)
                                            {
                                                result.Success &= ReadSoundFiles(connectedDevice);
                                            }
                                            else
                                            {
                                                result.AddMessage((target.Serial).ToString(),
                                                    Properties.Resources.sCorDLFailed);
                                                result.Success &= false;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    result.AddMessage(serial.ToString("X"), Properties.Resources.sLoggerNotInRange);
                                    result.Success &= false;
                                }


                                // SET OPTO=0 to restore RF mode

                                connectedDevice.SendCommand(new Phocus.PhocusCore.Commands.AutoWake(true), Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);

                            }
                            catch (Exception e)
                            {
                                Utilities.Log.Error(TAG, e);
                                result.AddMessage(serial.ToString("X"), Properties.Resources.sLoggerNotInRange);
                                result.Success = false;
                            }
                        }
                    }
                    else
                    {
                        // Reached only when loggerSerials is null.
                        result.AddMessage(Properties.Resources.sDevice, Properties.Resources.sNoDataToReadback);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception outside the per-logger try, such as one from the first readback,
                // the sound download or the mode switch, ends work on this unit and records its
                // message. The finally still restores the settings if they were changed.
                Utilities.Log.Error(TAG, e);
                result.AddMessage(Properties.Resources.sDevice, e.Message);
                result.Success = false;
            }
            finally
            {
                // undoes the switch to wired mode without auto readback, after a cancel too
                if (soundReadbackSuccess)
                {
                    // AUTOREADBACK=1;
                    connectedDevice.SendCommand(new Phocus.PhocusCore.Commands.CHG(1), Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);

                    // Sends back the mode captured by the earlier query, which undoes the switch
                    // to wired.
                    connectedDevice.SendCommand(mode, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);
                }
                // The lock is released last, so the restore commands above are sent while this
                // routine still holds the unit.
                connectedDevice.DeviceLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Reads the back.
        /// </summary>
        /// <returns></returns>
        public static RoutineResult ReadBack(List<int> loggerSerials, bool ReadBackSound = false)
        {
            // Runs a readback across every connected unit with one shared result. The flag is
            // raised first because the loops below stop, and ConfigureCommsDevices sends nothing,
            // while it is false. CancelReadback can lower it at any time from another thread.
            m_IsRunningReadback = true;
            // Resets the shared code. The per-unit readback sets it to LOG_NEW_DATA when any
            // RecRead returns that code, so after the run it shows whether new data was reported;
            // within this class only these two assignments write it.
            ReadBackResultsCode = ResultCodes.LOG_END_DATA;

            var result = new RoutineResult();

            // Success starts true. With no units connected it stays true, and only the "not
            // connected" message below signals the problem.
            result.Success = true;
            foreach (PhocusDevice connectedDevice in Manager.ConnectedDevices)
            {
                ReadbackDevice(connectedDevice, ref result, loggerSerials, ReadBackSound);
            }

            // ConnectedDevices builds a fresh snapshot on each read, so this count can differ from
            // the set just iterated if a unit was attached or removed in between.
            if (Manager.ConnectedDevices.Count() == 0)
            {
                result.AddMessage(Properties.Resources.sDevice, Properties.Resources.sNotConnected);
            }
            m_IsRunningReadback = false;
            return result;
        }

        /// <summary>
        /// Stores the sound files found in the unit's FSDir listing. For each entry it finds or
        /// creates the logger row by file Id and an epoch row by recording time, sends CORDUMP and
        /// CORMETA for the entry's index, writes the wav files, and records their paths on the
        /// epoch. It returns false only when the listing or a dump fails with PC_FAILURE, or when
        /// an exception escapes the outer try. Other failures skip the file, so true does not mean
        /// every file was saved.
        /// </summary>
        private static bool ReadSoundFiles(PhocusDevice connectedDevice)
        {
            try
            {
                var dir = new Phocus.PhocusCore.Commands.Audio.FSDir("/");

                // We send FSDir here for the indexes
                var cmd_result = connectedDevice.QueryCommand(dir);
                // serialTitle is declared outside the loop, so if a file fails before its logger
                // is loaded, the log line in the catch shows the title kept from the last file
                // that reached that step.
                string serialTitle = "";
                if (cmd_result.Success)
                {
                    // For every file that the logger has
                    foreach (var file in dir.IndexList)
                    {
                        // Cancellation is checked per file, so a file whose commands have started
                        // is completed before the loop stops.
                        if (!m_IsRunningReadback)
                        {
                            break;
                        }

                        // Get the logger data
                        // Only create if it doesn't exist
                        // Save the logger
                        string sound_file_path,
                               radio_sound_file_path;

                        try
                        {
                            // A separate adapter is opened for each file and disposed by the using
                            // block, even when a step throws.
                            using (var conn = Valmebex.SydeRex.SydeRexDatabase.DbAdapter.GetNewAdapter())
                            {
                                var existingLogger = conn.Loggers.FirstOrDefault(l => l.serial == file.Id.Value);
                                // A missing logger row is created and saved at once, so the epoch
                                // lookup below works on a stored logger.
                                if (existingLogger == null)
                                {
                                    existingLogger = new SydeRexDatabase.Logger
                                    {
                                        serial = file.Id.Value
                                    };

                                    conn.Loggers.Add(existingLogger);
                                    conn.SaveChanges();
                                }

                                // Epochs are matched by exact recording start time, so reading the
                                // same file twice reuses the epoch instead of adding a second one.
                                // A new epoch copies the logger's stored latitude and longitude
                                // and starts with cnv and lcf at 0.
                                if (!existingLogger.Epoches.Any(e => e.start_date_time == file.RecTime.Value))
                                {
                                    existingLogger.Epoches.Add(new Valmebex.SydeRex.SydeRexDatabase.Epoch()
                                    {
                                        start_date_time = file.RecTime.Value,
                                        latitude = existingLogger.latitude,
                                        longitude = existingLogger.longitude,
                                        cnv = 0,
                                        lcf = 0
                                    });

                                    conn.SaveChanges();
                                }

                                // Looked up again after the save, so one lookup covers both a
                                // newly added and an existing epoch; the null check below still
                                // guards the file writing.
                                var epoch = existingLogger.Epoches.FirstOrDefault(e => e.start_date_time == file.RecTime.Value);

                                serialTitle = existingLogger.SerialTitle;

                                // Prepare the CORDUMP command
                                var cordump = new Phocus.PhocusCore.Commands.Audio.Cordump("/")
                                {
                                    file =
                                    {
                                        Value = file.Index.Value
                                    }
                                };

                                // CORDUMP is sent with the entry's Index from the listing, not its
                                // Id, and the text saved below is read from cordump.SoundString.
                                cmd_result = connectedDevice.SendCommand(cordump, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);

                                if (cmd_result.Success)
                                {
                                    // Prepare the CORMETA Command
                                    var cormeta = new Phocus.PhocusCore.Commands.Audio.CorMeta("/")
                                    {
                                        index =
                                    {
                                        Value = file.Index.Value
                                    }
                                    };
                                    // CORMETA for the same index fills the metadata object that
                                    // SaveSoundFile receives as its last argument; the result of
                                    // this command is not checked.
                                    connectedDevice.SendCommand(cormeta, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);
                                    var noise_samples = cormeta.NoiseSamples;
                                    var radio_samples = cormeta.RadioSamples;

                                    if (epoch != null)
                                    {
                                        // The name is the epoch id, a space, and the start time
                                        // formatted as day-month-year and hours-minutes-seconds
                                        // joined by dashes, then ".wav". For epoch 42 it starts
                                        // "42 ". Dashes keep colons out of the name, which Windows
                                        // file names cannot contain. The radio file uses the same
                                        // name prefixed with "radio_".
                                        string sound_file_name = String.Format("{0} {1}.wav", epoch.id,
                                            epoch.start_date_time.ToString("dd-MM-yy HH-mm-ss"));

                                        var radioSoundFileName = "radio_" + sound_file_name;


                                        // Save file

                                        if (Phocus.PhocusCore.AudioHelper.SaveSoundFile(file.Id.ToString(),
                                            sound_file_name, radioSoundFileName,
                                            cordump.SoundString, GeneralSettings.LocationSettings.GetCurrentPhocusDBPath()
                                            , cormeta))
                                        {
                                            // The paths are stored only when SaveSoundFile returns
                                            // true. They are built from GetPhocusAudioPath, a
                                            // folder named after the file Id, and the file name.
                                            epoch.sound_file =
                                                sound_file_path = System.IO.Path.Combine(
                                                    GeneralSettings.LocationSettings.GetPhocusAudioPath(),
                                                    file.Id.ToString(), sound_file_name);

                                            epoch.radio_sound_file =
                                                radio_sound_file_path = System.IO.Path.Combine(
                                                    GeneralSettings.LocationSettings.GetPhocusAudioPath(),
                                                    file.Id.ToString(), radioSoundFileName);

                                            conn.SaveChanges();
                                        }
                                    }
                                }
                                else if (cmd_result.result_code == ResultCodes.PC_FAILURE)
                                {
                                    return false;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Utilities.Log.Message("SOUND FILE", serialTitle);
                            Utilities.Log.Error(TAG, e);
                        }
                    }
                }
                else
                {
                    // A failed listing is logged. Unless its code is PC_FAILURE, the method still
                    // returns true, just as it would for an empty listing.
                    Utilities.Log.Message(TAG, "FSDIR Command Failed");
                    Utilities.Log.Message("FSDIR Fail message", cmd_result.ResultDescription());
                    if (cmd_result.result_code == ResultCodes.PC_FAILURE)
                    {
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                Utilities.Log.Error(TAG, e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the configuration.
        /// </summary>
        /// <returns></returns>
        private static bool ReadConfig(PhocusDevice connectedDevice)
        {
            // Returns false only if the configuration query throws; the return value does not show
            // whether the unit accepted the query.
            try
            {
                var config = new Phocus.PhocusCore.Commands.Configuration.ConfigCommand("/");

                connectedDevice.QueryCommand(config);
            }
            catch (Exception e)
            {
                Utilities.Log.Error(TAG, e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads recorded data from one unit. RecReset must succeed before RecRead runs in a loop,
        /// and each record set is saved on a background task. After reading, it queries the unit's
        /// comms configuration and applies it again through ConfigureCommsDevices, keeping the
        /// unit's current auto-readback setting. It returns false for an unexpected RecRead code, a
        /// PC_FAILURE on the reset, or an exception.
        /// </summary>
        private static bool ReadBack(PhocusDevice connectedDevice)
        {
            var success = true;
            try
            {
                var stopWatch = new Stopwatch();
                stopWatch.Restart();

                Utilities.Log.Message(TAG, "Readback has started");
                // Reset reading process
                var resetReadback = new Phocus.PhocusCore.Commands.RecReset();


                // If the reset fails with a code other than PC_FAILURE, the read loop is skipped,
                // but the method still continues to the configuration step and returns true.
                var result = connectedDevice.QueryCommand(resetReadback);

                if (result.Success)
                {
                    var comResult = new CommsResult();

                    do
                    {

                        var readback = new Phocus.PhocusCore.Commands.RecRead();

                        comResult = connectedDevice.QueryCommand(readback);
                        // break here only leaves the switch. The do-loop ends through the !Success
                        // test below or when the shared flag is lowered.
                        switch (comResult.result_code)
                        {
                            // Device returns this code then all data have been read back
                            case ResultCodes.LOG_END_DATA:
                                break;

                            // While there are still files to be send, the device returns LOG_NEW_DATA code
                            case ResultCodes.LOG_NEW_DATA:
                                // This writes the shared static code, so once any unit reports new
                                // data the value stays LOG_NEW_DATA for the rest of the run.
                                ReadBackResultsCode = comResult.result_code;
                                break;

                            // when error, back off
                            default:
                                Utilities.Log.Error(TAG, comResult.ResultDescription());
                                // An unexpected code makes the method report failure but does not
                                // end the loop by itself; the Success test below decides that.
                                success = false;
                                break;
                        }
                        if (readback.LoggerData != null)
                        {
                            // Each record set is saved on its own task, which is started and not
                            // awaited. Saving overlaps the next RecRead and may still run after
                            // this method returns, while Save's lock keeps the saves one at a
                            // time. readback is declared inside the loop, so each lambda captures
                            // that iteration's object.
                            new Task(() => { Save(readback.LoggerData); }).Start();
                        }

                        if (!comResult.Success)
                        { break; }
                    } while (m_IsRunningReadback);
                }
                else
                {
                    Utilities.Log.Message("readback log data", result.ResultDescription());
                    if (result.result_code == ResultCodes.PC_FAILURE)
                    {
                        return false;
                    }
                }
                Utilities.Log.Message(TAG, "Readback has finished");

                // readbackResult collects only the messages from ConfigureCommsDevices. It is not
                // passed out, so configuration failures here do not reach the caller's result.
                var readbackResult = new RoutineResult();

                var getConfigResult = connectedDevice.QueryCommand(new Phocus.PhocusCore.Commands.Configuration.CommsConfig("/"));

                bool AutoReadback = false;

                try
                {
                    // The unit's current threshold is read so that the reconfiguration keeps it.
                    // Exactly "3" counts as auto-readback on; any other text, a missing entry, or
                    // any exception while reading it counts as off.
                    AutoReadback = getConfigResult.ResultData["AUTO DOWNLOAD THRESH"] == "3";
                }
                catch
                {

                }

                // If the readback was cancelled by now, the flag is false and
                // ConfigureCommsDevices sends none of its commands.
                ConfigureCommsDevices(connectedDevice,AutoReadback, ref readbackResult);
            }
            catch (Exception ex)
            {
                Utilities.Log.Error(TAG, ex);
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Cancels the readback.
        /// </summary>
        public static void CancelReadback()
        {
            // Only lowers the shared flag. Each loop notices at its next check, so a command
            // already sent finishes and the cleanup in finally blocks still runs.
            m_IsRunningReadback = false;
        }

        /// <summary>
        /// Saves the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        public static bool Save(PhocusLogger item)
        {
            // Writes one logger's record set to the database under m_DatabaseLock, so saves
            // started by readback tasks run one at a time. It finds or creates the logger row,
            // then for each epoch finds or creates a row by logger and start time, fills its
            // measurements and configuration link, and adds missing histogram bins. A
            // SymphonieRecord also adds a deployment record. Each insert is preceded by a lookup,
            // so saving the same data again adds no duplicates, and any exception is logged and
            // returned as false.
            try
            {
                Monitor.Enter(m_DatabaseLock);
                using (var conn = Valmebex.SydeRex.SydeRexDatabase.DbAdapter.GetNewAdapter())
                {
                    var existingLogger = conn.Loggers.FirstOrDefault(l => l.serial == item.Serial);

                    // A logger row is created only for a nonzero serial. Coordinates are copied
                    // only when the record has a location marked confident; otherwise they stay
                    // unset.
                    if (existingLogger == null && item.Serial != 0)
                    {
                        try
                        {
                            existingLogger = new Valmebex.SydeRex.SydeRexDatabase.Logger
                            {
                                serial = item.Serial
                            };

                            if (item.Location != null && item.Location.isConfident)
                            {
                                existingLogger.latitude = item.Location.Latitude;
                                existingLogger.longitude = item.Location.Longitude;
                            }

                            conn.Loggers.Add(existingLogger);
                            conn.SaveChanges();
                        }
                        catch (Exception ex)
                        {
                            Utilities.Log.Error(TAG, ex);
                            // Rethrown to the outer catch, which logs it again and returns false.
                            throw;
                        }
                    }

                    // Epochs whose CNV equals 127 are left out, and the rest are written in
                    // start-time order; for example, epochs starting at 02:00, 01:00 and 03:00 are
                    // saved as 01:00, 02:00, 03:00.
                    foreach (var epoch in item.Epochs.Values.Where(e => e.CNV != 127).OrderBy(e => e.StartDateTime))
                    {
                        Utilities.Log.Message(TAG, string.Format("Saving {0:X} log nr {1}", item.Serial, epoch.LogId));

                        // An epoch is identified by its logger's serial and exact start time, so
                        // reading the same record set again updates the existing row instead of
                        // adding another.
                        var existingEpoch = conn.Epoches.FirstOrDefault(e => e.logger_serial == existingLogger.serial
                                                                                  && e.start_date_time ==
                                                                                  epoch.StartDateTime);

                        if (existingEpoch == null)
                        {
                            existingEpoch = conn.Epoches.Add(new Valmebex.SydeRex.SydeRexDatabase.Epoch()
                            {
                                start_date_time = epoch.StartDateTime,
                                logger_serial = existingLogger.serial
                            });

                            // Saved at once, before existingEpoch.id is used as the histogram
                            // epoch_id below.
                            conn.SaveChanges();
                        }

                        // Only Logging epochs carry measurements and a configuration link.
                        // Histogram epochs only add bins below, and other types only make sure the
                        // epoch row exists.
                        if (epoch.Type == EpochLogType.Logging)
                        {
                            existingEpoch.battery_percent_remaining = epoch.BatteryRemain;
                            existingEpoch.battery_voltage = epoch.BatteryVoltage;
                            existingEpoch.cnv = epoch.CNV;
                            existingEpoch.coulomb_count = epoch.CoulombCount;
                            existingEpoch.lcf = epoch.LCF;
                            existingEpoch.temperature = epoch.Temperature;
                            existingEpoch.latitude = epoch.Location.Latitude;
                            existingEpoch.longitude = epoch.Location.Longitude;

                            // A position of exactly 0,0 is stored as no position, with both
                            // columns set to null; a position with only one zero coordinate is
                            // kept.
                            if (existingEpoch.latitude == 0 && existingEpoch.longitude == 0)
                            {
                                existingEpoch.latitude = existingEpoch.longitude = null;
                            }

                            existingEpoch.outlier_thresh = epoch.OutlierThresh;
                            existingEpoch.TH4 = epoch.TH4;
                            existingEpoch.TH3 = epoch.TH3;
                            existingEpoch.TH2 = epoch.TH2;
                            existingEpoch.CNT4 = epoch.CNT4;
                            existingEpoch.CNT3 = epoch.CNT3;
                            existingEpoch.CNT2 = epoch.CNT2;

                            existingEpoch.duration = (int)epoch.Duration;
                            existingEpoch.epoch_result_code = (int)epoch.Status;

                            // An epoch keeps the configuration it was first linked to. Only an
                            // epoch without one looks up the configuration by ConfigGuid; if none
                            // exists, it creates one with duration and max_seconds_histogram both
                            // taken from this epoch's Duration.
                            if (existingEpoch.Configuration == null)
                            {
                                var config =
                                    conn.Configurations.FirstOrDefault(c => c.guid == epoch.ConfigGuid);

                                if (config == null)
                                {
                                    config = conn.Configurations.Add(new Valmebex.SydeRex.SydeRexDatabase.Configuration
                                    {
                                        guid = epoch.ConfigGuid,
                                        duration = epoch.Duration,
                                        max_seconds_histogram = epoch.Duration
                                    });
                                    conn.SaveChanges();
                                }

                                existingEpoch.config_guid = config.guid;
                            }
                        }

                        if (epoch.Type == EpochLogType.Logging || epoch.Type == EpochLogType.Histogram)
                        {
                            // Each entry's key is the bin timestamp. A bin set is added only when
                            // no row with the same epoch id and timestamp exists, and each
                            // addition is saved at once.
                            foreach (var bins in epoch.Histograms)
                            {
                                if (
                                    conn.Histograms.FirstOrDefault(
                                        h =>
                                            h.epoch_id == existingEpoch.id && h.timestamp == bins.Key) ==
                                    null)
                                {
                                    conn.Histograms.Add(new Valmebex.SydeRex.SydeRexDatabase.Histogram
                                    {
                                        epoch_id = existingEpoch.id,
                                        timestamp = bins.Key,
                                        ListOfBins = bins.Value
                                    });
                                    conn.SaveChanges();
                                }
                            }
                        }
                        Utilities.Log.Message(TAG, string.Format("{0:X} Log nr {1} saved!", item.Serial, epoch.LogId));
                    }

                    // Deployment records are keyed by logger serial and record timestamp. A
                    // missing location leaves latitude and longitude null through the ?. operator.
                    if (item.RecType == RecContent.SymphonieRecord)
                    {
                        if (
                            conn.DeploymentRecords.Where(
                                l => l.logger == item.Serial && l.timestamp == item.RecTimestamp)
                                .FirstOrDefault() == null)
                        {
                            var newRecord = new Valmebex.SydeRex.SydeRexDatabase.DeploymentRecord
                            {
                                logger = item.Serial,
                                timestamp = item.RecTimestamp,
                                latitude = item.Location?.Latitude,
                                longitude = item.Location?.Longitude,
                                battery_voltage = item.BatteryVoltage,
                                battery_remain = item.BatteryRemain,
                                temperature = item.Temperature

                            };
                            conn.DeploymentRecords.Add(newRecord);
                        }
                    }

                    // This final save stores the field updates made to existing epochs and any new
                    // deployment record; neither was saved inside the loop.
                    conn.SaveChanges();
                    Utilities.Log.Message(TAG, string.Format("{0:X} saved!", item.Serial));
                }
            }
            catch (Exception ex)
            {
                Utilities.Log.Error(TAG, ex);
                return false;
            }
            finally
            {
                // Released in the finally so that a failed save cannot block later saves.
                Monitor.Exit(m_DatabaseLock);
            }
            return true;
        }

        /// <summary>
        /// Clears the comms.
        /// </summary>
        public static void ClearComms()
        {
            // Clears records and the file system on every connected unit, one unit at a time under
            // its write lock. An exception on one unit is logged and the next unit is still
            // cleared; nothing is reported to the caller.
            foreach (PhocusDevice connectedDevice in Valmebex.SydeRex.Application.Device.Manager.ConnectedDevices)
            {
                connectedDevice.DeviceLock.EnterWriteLock();

                try
                {
                    Utilities.Log.Message(TAG, "Clearing Comms");

                    var fsclear = new Phocus.PhocusCore.Commands.Audio.FSClear("/");
                    var recc = new Phocus.PhocusCore.Commands.RecClear();

                    // RecClear is sent before FSClear, and neither command's result is checked.
                    connectedDevice.SendCommand(recc, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);
                    connectedDevice.SendCommand(fsclear, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);
                    Utilities.Log.Message(TAG, "Comms Cleared");
                }
                catch (Exception ex)
                {
                    Utilities.Log.Error(TAG, ex);
                }
                finally
                {
                    connectedDevice.DeviceLock.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Configures the comms devices.
        /// </summary>
        /// <param name="connectedDevice">The connected device.</param>
        /// <returns></returns>
        public static bool ConfigureCommsDevices(PhocusDevice connectedDevice, bool AutoReadback, ref RoutineResult result, int CommissionDelay = 5, string config = "E3M FM")
        {
            // Rewrites the comms settings of one unit: display language from the current culture,
            // time zone, commissioning delay, auto-readback and GPS lock. It then sets the unit's
            // clock if the unit reports that it needs updating. All of this runs only while the
            // shared readback flag is set; otherwise it logs and returns true without sending
            // anything. A rejected configuration adds a message but still returns true, and only
            // an exception returns false and clears result.Success.
            Utilities.Log.Message(TAG, "Configuring Comms Device");

            try
            {
                if (m_IsRunningReadback)
                {
                    // Stays 0 unless the unit reports a readable commissioning delay; in the
                    // choice below, 0 means no device value.
                    int deviceCommissionDelay = 0;


                    // GetCommsVersion asks the first unit in the connected snapshot for its
                    // version, which is not necessarily connectedDevice when several units are
                    // attached.
                    var commsConfig = connectedDevice.QueryCommand(new Phocus.PhocusCore.Commands.Configuration.CommsConfig(GetCommsVersion(), "/"));

                    if (commsConfig.Success)
                    {
                        try
                        {
                            // Only the first space-separated token is parsed, so a text such as
                            // "12 min" gives 12. A missing entry or a non-numeric token lands in
                            // the catch and leaves the value at 0.
                            deviceCommissionDelay = int.Parse(commsConfig.ResultData["COMMISSIONING DELAY"].Split(' ')[0]);
                        }
                        catch (Exception)
                        {
                            Utilities.Log.Message(TAG, "NO COMMISSION");
                        }
                    }

                    var commsCfg = new Phocus.PhocusCore.Commands.Configuration.CommsConfig(GetCommsVersion(), "/");

                    // Send as english as default
                    string CultureTitle = System.Globalization.CultureInfo.CurrentCulture.EnglishName;

                    // The culture's English name is tested, so "German (Germany)" starts with
                    // "German" and selects 5. Every other culture, English ones included, selects
                    // 0.
                    if (CultureTitle.StartsWith("English"))
                    {
                        commsCfg.lcd_language.Value = 0;
                    }
                    else if (CultureTitle.StartsWith("German"))
                    {
                        commsCfg.lcd_language.Value = 5;
                    }
                    else
                    {
                        // Default = English
                        commsCfg.lcd_language.Value = 0;
                    }

                    // The offset is split into whole hours and minutes with the same sign: +05:30
                    // gives 5 and 30, and -03:30 gives -3 and -30. It is taken for the current
                    // local time, so any daylight saving now in effect is included.
                    var time = System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
                    commsCfg.timezone_hrs.Value = time.Hours;
                    commsCfg.timezone_mins.Value = time.Minutes;
                    commsCfg.commissioning.Value = CommissionDelay;
                    // CanAutoReadback returns true as written, so auto_readback is always set
                    // here: 3 when the unit's setting was on and 0 when it was off.
                    if (CanAutoReadback())
                    {
                        if (AutoReadback)
                        {
                            commsCfg.auto_readback.Value = 3;
                        }
                        else
                        {
                            commsCfg.auto_readback.Value = 0;
                        }
                    }
                    else
                    {
                        // RemoveAt drops a field by its position in the command's field list;
                        // positions are counted after any earlier removal.
                        commsCfg.Fields.RemoveAt(5);
                    }

                    // The caller's delay is used unless it is the default 5. With CommissionDelay
                    // 5 and a device value of 12, the unit keeps 12; with CommissionDelay 7 it
                    // gets 7; with a device value of 0 or none it gets 5.
                    if (CommissionDelay == 5 && deviceCommissionDelay != 0)
                    {
                        commsCfg.commissioning.Value = deviceCommissionDelay;
                    }

                    commsCfg.rop.Value = false;

                    // gps location locking
                    commsCfg.gps_lock.Value = true;

                    // Calling RemoveAt(8) twice drops the entries at positions 8 and 9, because
                    // the second call removes the entry that moved into position 8. Both are left
                    // out when CanGPSLock is false.
                    if (!CanGPSLock())
                    {
                        commsCfg.Fields.RemoveAt(8);
                        commsCfg.Fields.RemoveAt(8);
                    }

                    var configResult = connectedDevice.SendCommand(commsCfg, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);

                    if (!configResult.Success)
                    {
                        result.AddMessage(Properties.Resources.sCommsDevice_Label, Properties.Resources.sCommsConfigFailed);
                    }

                    // Set realtime clock
                    var rtc = new Phocus.PhocusCore.Commands.RTC("/");

                    connectedDevice.QueryCommand(rtc);

                    // The clock is queried first and written only when the query reports
                    // UpdateRequired; the value written is local time, not UTC.
                    if (rtc.UpdateRequired)
                    {
                        rtc.DeviceDateTime.Value = DateTime.Now;

                        connectedDevice.SendCommand(rtc, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);
                    }
                }
                Utilities.Log.Message(TAG, "Comms Device configuration finished");

                return true;
            }
            catch (Exception ex)
            {
                result.AddMessage(Properties.Resources.sCommsDevice_Label, Properties.Resources.sCommsConfigFailed);

                result.Success = false;
                Utilities.Log.Error(TAG, ex);

                return false;
            }
        }

        /// <summary>
        /// Returns true unconditionally, so callers always take the auto-readback branch.
        /// </summary>
        public static bool CanAutoReadback()
        {
            return true;
        }

        /// <summary>
        /// These thresholds are compared with Version's &gt;= operator, which compares major and
        /// then minor as numbers. So 1.60 is above both 1.7 and 1.59, and a unit reporting 1.7
        /// passes HAS_MODEM (1.5) but fails HAS_GPSLOCK.
        /// </summary>
        private static Version HAS_AUTO_READBACK = new Version(1, 4);
        private static Version HAS_MODEM = new Version(1, 5);
        private static Version HAS_GPSLOCK = new Version(1, 60);

        /// <summary>
        /// Sends LI to the connected units in snapshot order and returns the version from the first
        /// unit whose call does not throw, whatever that call's result code was. With no units, or
        /// if every call throws, it falls back to version 1.4.
        /// </summary>
        public static Version GetCommsVersion()
        {
            foreach (var connectedDevice in Manager.ConnectedDevices)
            {
                try
                {
                    var force_version = new Phocus.PhocusCore.Commands.LI("/");
                    connectedDevice.SendCommand(force_version, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);
                    return force_version.DeviceVersion;
                }
                catch (Exception e)
                {
                    Utilities.Log.Message(TAG, "Getting device version");
                    Utilities.Log.Error(TAG, e);
                }
            }

            // 1.4 older version is the lowest version
            return new Version(1, 4);
        }

        /// <summary>
        /// Each unit is asked for its version, but result is overwritten on every pass, so the
        /// answer reflects only the last unit in the snapshot. With no units it returns true, and a
        /// unit reporting 1.4 gives false.
        /// </summary>
        public static bool CanDisplayModem()
        {
            var result = true;
            var version = new Version();

            foreach (var connectedDevice in Device.Manager.ConnectedDevices)
            {
                var li = new Phocus.PhocusCore.Commands.LI("/");
                connectedDevice.SendCommand(li, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);

                version = li.DeviceVersion;

                result = version >= HAS_MODEM;
            }

            return result;
        }

        /// <summary>
        /// Follows the same pattern as CanDisplayModem against HAS_GPSLOCK: the last unit decides
        /// and no units gives true. A unit reporting 1.7 gives false because minor 7 is below 60.
        /// </summary>
        public static bool CanGPSLock()
        {
            var result = true;
            var version = new Version();

            foreach (var connectedDevice in Device.Manager.ConnectedDevices)
            {
                var li = new Phocus.PhocusCore.Commands.LI("/");
                connectedDevice.SendCommand(li, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);

                version = li.DeviceVersion;

                result = version >= HAS_GPSLOCK;
            }

            return result;
        }


        /// <summary>
        /// The configs
        /// </summary>
        public static Dictionary<string, string> CONFIGS = new Dictionary<string, string>()
        {
            {"PRE3", "0"},
            {"P3M", "0x0201"},
            {"E3M FM", "0x0202"},
            {"E3M AM", "0x0203"},

            {"E3M FM hyQ", "0x0204"},
            {"E3M AM hyQ", "0x0205"}
        };

        /// <summary>
        /// Programs the specified configuration.
        /// </summary>
        /// <param name="Config">The configuration.</param>
        /// <param name="result">The result.</param>
        /// <returns></returns>
        public static bool Program(SydeRexDatabase.Configuration Config, SydeRexDatabase.DrivebyConfiguration DBConfig, bool SurveyMode, ref RoutineResult result, int CommissionDelay = 5)
        {
            // Writes a complete configuration to every connected unit. For each unit it clears the
            // stored configuration, then runs the same sequence for each of the six CONFIGS
            // entries: product code, clock, reset, epoch, schedule, miscellaneous, COR, drive-by
            // and day settings, followed by the comms, modem and script configuration. Failed
            // commands become messages and the sequence continues. A null Config or an exception
            // returns false at once and leaves later units unprogrammed; otherwise the method
            // returns true even when messages were added.
            foreach (var connectedDevice in Valmebex.SydeRex.Application.Device.Manager.ConnectedDevices)
            {
                // To prevent AUTO READBACK from running when
                // attempting to send commands
                m_IsRunningReadback = true;
                // Because the flag is raised before this lock, ConfigureCommsDevices below sends
                // its commands. The finally releases the lock and lowers the flag for each unit,
                // early returns included.
                connectedDevice.DeviceLock.EnterWriteLock();
                CommsResult cmd_result = new CommsResult();
                try
                {
                    // Checked after the lock is taken, so the finally also covers this early
                    // return. A null DBConfig, or a DBConfig.enabled without a value, throws on
                    // the next line and is handled by the catch below, which returns false.
                    if (Config == null)
                    {
                        result.AddMessage(Properties.Resources.sConfig, Properties.Resources.sNullConfig);
                        return false;
                    }

                    bool enabled = DBConfig.enabled.Value;
                    bool auto_readback = Config.auto_readback.Value;

                    Utilities.Log.Message(TAG, "Program has started");
                    // Clear config
                    cmd_result = connectedDevice.SendCommand(new Phocus.PhocusCore.Commands.Configuration.CFGClear("/"),
                        Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);

                    if (!cmd_result.Success)
                    {
                        // A failed clear is reported, but programming continues.
                        result.AddMessage("CFG Clear", cmd_result.result_line);
                    }

                    // Each pass uses one CONFIGS entry. Its value is the product code sent first,
                    // and its key chooses the epoch, COR, modem report and HTTP values below.
                    foreach (var config in CONFIGS)
                    {
                        // Set product
                        var cfgProduct = new Phocus.PhocusCore.Commands.Configuration.CFGProduct("/") { Product = { Value = config.Value } };

                        cmd_result = connectedDevice.SendCommand(cfgProduct, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);

                        if (!cmd_result.Success)
                        {
                            result.AddMessage("CFG Product", cmd_result.result_line);
                        }

                        // Set realtime clock
                        var rtc = new Phocus.PhocusCore.Commands.RTC("/");

                        // This is the same clock check as in ConfigureCommsDevices: query first,
                        // and write local time only when UpdateRequired is set. It is repeated for
                        // each entry.
                        connectedDevice.QueryCommand(rtc);

                        if (rtc.UpdateRequired)
                        {
                            rtc.DeviceDateTime.Value = DateTime.Now;

                            connectedDevice.SendCommand(rtc, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);
                        }

                        // Reste config
                        var cfgReset = new Phocus.PhocusCore.Commands.Configuration.ConfigReset("/");
                        // The reset is sent after the product code and clock and before this
                        // entry's other settings; a failure is reported and the following commands
                        // are still sent.
                        cmd_result = connectedDevice.QueryCommand(cfgReset);

                        if (!cmd_result.Success)
                        {
                            result.AddMessage(Properties.Resources.sReset, Properties.Resources.sResetFailed);
                        }

                        // Epoch configuration
                        var epochConfig = new Valmebex.Phocus.PhocusCore.Commands.Configuration.ConfigEpoch("/")
                        {
                            EpochLength = { Value = (int)Config.duration },
                        };

                        // Without survey mode, the length comes from Config.duration and the
                        // threshold is 17. MaxEpochPerDay is 3 for "P3M", 1 for "PRE3" and both
                        // E3M keys without "hyQ", and 0 for the two "hyQ" keys, which fall to
                        // default. Survey mode sets length 2700 and threshold 53 for all keys and
                        // MaxEpochPerDay 1, except the default branch, which keeps 0.
                        switch (config.Key)
                        {
                            case "PRE3":
                                epochConfig.MaxEpochPerDay.Value = 1;
                                epochConfig.OutlierThreshold.Value = 17;
                                if (SurveyMode)
                                {
                                    epochConfig.MaxEpochPerDay.Value = 1;
                                    epochConfig.EpochLength.Value = 2700;
                                    epochConfig.OutlierThreshold.Value = 53;
                                }
                                break;
                            case "P3M":
                                epochConfig.MaxEpochPerDay.Value = 3;
                                epochConfig.OutlierThreshold.Value = 17;
                                if (SurveyMode)
                                {
                                    epochConfig.MaxEpochPerDay.Value = 1;
                                    epochConfig.EpochLength.Value = 2700;
                                    epochConfig.OutlierThreshold.Value = 53;
                                }
                                break;
                            case "E3M FM":
                                epochConfig.MaxEpochPerDay.Value = 1;
                                epochConfig.OutlierThreshold.Value = 17;
                                if (SurveyMode)
                                {
                                    epochConfig.MaxEpochPerDay.Value = 1;
                                    epochConfig.EpochLength.Value = 2700;
                                    epochConfig.OutlierThreshold.Value = 53;
                                }
                                break;

                            case "E3M AM":
                                epochConfig.MaxEpochPerDay.Value = 1;
                                epochConfig.OutlierThreshold.Value = 17;
                                if (SurveyMode)
                                {
                                    epochConfig.MaxEpochPerDay.Value = 1;
                                    epochConfig.EpochLength.Value = 2700;
                                    epochConfig.OutlierThreshold.Value = 53;
                                }
                                break;
                            default:
                                epochConfig.MaxEpochPerDay.Value = 0;
                                epochConfig.OutlierThreshold.Value = 17;
                                if (SurveyMode)
                                {
                                    epochConfig.MaxEpochPerDay.Value = 0;
                                    epochConfig.EpochLength.Value = 2700;
                                    epochConfig.OutlierThreshold.Value = 53;
                                }
                                break;
                        }

                        // Schedule config
                        var schedule = new Valmebex.Phocus.PhocusCore.Commands.Configuration.ConfigSchedule("/");

                        // Epoch configurations are ordered by start hour only. OrderBy is stable,
                        // so two entries in the same hour keep their stored order; for example,
                        // 06:45 stored before 06:10 stays first. Only the first three become
                        // Epoch1 to Epoch3.
                        var scheduleTimes = Config.EpochConfigurations.OrderBy(p => p.start_time.Value.Hour);

                        var schedule_time = scheduleTimes.ElementAtOrDefault(0);

                        if (schedule_time != null)
                        {
                            schedule.Epoch1Hours.Value = schedule_time.start_time.Value.Hour;
                            schedule.Epoch1Minutes.Value = schedule_time.start_time.Value.Minute;
                        }


                        try
                        {
                            // ElementAtOrDefault returns null past the end of the sequence, so
                            // fewer than three configured epochs leave the later Epoch fields at
                            // their defaults.
                            schedule_time = scheduleTimes.ElementAtOrDefault(1);
                        }
                        catch
                        {
                            schedule_time = null;
                        }

                        if (schedule_time != null)
                        {
                            schedule.Epoch2Hours.Value = schedule_time.start_time.Value.Hour;
                            schedule.Epoch2Minutes.Value = schedule_time.start_time.Value.Minute;
                        }


                        try
                        {
                            schedule_time = scheduleTimes.ElementAtOrDefault(2);
                        }
                        catch
                        {
                            schedule_time = null;
                        }

                        if (schedule_time != null)
                        {
                            schedule.Epoch3Hours.Value = schedule_time.start_time.Value.Hour;
                            schedule.Epoch3Minutes.Value = schedule_time.start_time.Value.Minute;
                        }

                        schedule.RecordAll.Value = SurveyMode;


                        // The epoch settings are sent in serial format and the schedule in binary.
                        // Each failure adds its own message and the sequence continues.
                        cmd_result = connectedDevice.SendCommand(epochConfig, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);

                        if (!cmd_result.Success)
                        {
                            result.AddMessage(Properties.Resources.sEpochLabel, Properties.Resources.sEpochFailed);
                        }

                        cmd_result = connectedDevice.SendCommand(schedule, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Binary);

                        if (!cmd_result.Success)
                        {
                            result.AddMessage(Properties.Resources.sSchedule, Properties.Resources.sScheduleFailed);
                        }

                        // Misc Info
                        var cfgMisc = new Phocus.PhocusCore.Commands.Configuration.CFGMisc("/")
                        {
                            guid =
                            {
                                Value = (int) Config.guid
                            },
                            name =
                            {
                                Value = Config.name.Replace(':', 'H')
                            },
                            enable_recording_after_ep1 =
                            {
                                Value = true
                            },
                            rol_threshold =
                            {
                                Value = 3
                            }
                        };

                        // In the settings above, guid is cast to int and each colon in the name
                        // becomes 'H', so "06:30 site" is sent as "06H30 site". The two remaining
                        // fields are fixed values.
                        cmd_result = connectedDevice.SendCommand(cfgMisc, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);

                        if (!cmd_result.Success)
                        {
                            result.AddMessage(Properties.Resources.sMiscInfo, Properties.Resources.sMiscFailed);
                        }


                        var cfgCor = new Phocus.PhocusCore.Commands.Configuration.CFGCor("/");

                        // noise_secs is 15 for the four E3M keys and 10 for "PRE3" and "P3M";
                        // radio_secs is 10 for all keys.
                        switch (config.Key)
                        {

                            case "E3M FM":
                                cfgCor.noise_secs.Value = 15;
                                cfgCor.radio_secs.Value = 10;
                                break;
                            case "E3M AM":
                                cfgCor.noise_secs.Value = 15;
                                cfgCor.radio_secs.Value = 10;
                                break;
                            case "E3M FM hyQ":
                                cfgCor.noise_secs.Value = 15;
                                cfgCor.radio_secs.Value = 10;
                                break;
                            case "E3M AM hyQ":
                                cfgCor.noise_secs.Value = 15;
                                cfgCor.radio_secs.Value = 10;
                                break;
                            default:
                                cfgCor.noise_secs.Value = 10;
                                cfgCor.radio_secs.Value = 10;
                                break;
                        }


                        // fm_freq is set only when a broadcast configuration exists, and "P3M"
                        // always gets 0. Without a broadcast configuration the field keeps the
                        // command's default.
                        if (Config.BroadcastConfiguration != null)
                        {
                            cfgCor.fm_freq.Value = config.Key == "P3M" ? 0 : Config.BroadcastConfiguration.frequency.Value;
                        }


                        cmd_result = connectedDevice.SendCommand(cfgCor, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Binary);

                        if (!cmd_result.Success)
                        {
                            result.AddMessage(Properties.Resources.sCfgCor, Properties.Resources.sCfgCorFailed);
                        }


                        // Driveby configuration
                        var driveby = new Phocus.PhocusCore.Commands.Configuration.CFGDriveBy("/")
                        {
                            enable = { Value = enabled },
                            start_hour = { Value = DBConfig.start_time.Hour },
                            start_minute = { Value = DBConfig.start_time.Minute },
                            end_hour = { Value = DBConfig.end_time.Hour },
                            end_minute = { Value = DBConfig.end_time.Minute },
                            tx_interval_secs = { Value = DBConfig.interval }
                        };

                        // Driveby day configuration
                        var cfgDriveByDays = new Phocus.PhocusCore.Commands.Configuration.CFGWeek("/")
                        {
                            Day = { Value = DBConfig.days }
                        };

                        // The drive-by window uses only the hour and minute of DBConfig's times.
                        // The days value goes unchanged in a separate CFGWeek command.
                        cmd_result = connectedDevice.SendCommand(driveby, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);
                        if (!cmd_result.Success)
                        {
                            result.AddMessage(Properties.Resources.sDriveByLabel, Properties.Resources.sDriveByFailed);
                        }

                        cmd_result = connectedDevice.SendCommand(cfgDriveByDays, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);

                        if (!cmd_result.Success)
                        {
                            result.AddMessage(Properties.Resources.sDays, Properties.Resources.sDaysFailed);
                        }

                        Utilities.Log.Message(TAG, "Program has finished");

                        // These three run once per CONFIGS entry, inside the same lock. The
                        // product key is passed so the modem step can choose its report and HTTP
                        // values, and their failures go into the same result.
                        ConfigureCommsDevices(connectedDevice, auto_readback, ref result, CommissionDelay, config.Key);

                        ProgramModemConfig(connectedDevice, Config.BroadcastConfiguration, ref result, config.Key);

                        ProgramScripts(connectedDevice, ref result);
                    }
                }
                catch (Exception ex)
                {
                    // A single exception ends programming for this unit and returns false, so
                    // units later in the snapshot are not programmed.
                    Utilities.Log.Error(TAG, ex);
                    result.AddMessage(Properties.Resources.sDevice, ex.Message);
                    return false;
                }
                finally
                {
                    connectedDevice.DeviceLock.ExitWriteLock();
                    m_IsRunningReadback = false;
                }
            }
            return true;
        }

        /// <summary>
        /// Loads four scripts into slots 1 to 4: three from resource texts, and slot 4 with only
        /// two carriage returns. All four are sent before any result is checked, so one failure
        /// does not stop the rest. Each failure adds a message whose text is the slot label
        /// followed directly by the result line, so "pre" and "ERROR" give "preERROR". Only an
        /// exception clears result.Success.
        /// </summary>
        private static void ProgramScripts(PhocusDevice connectedDevice, ref RoutineResult result)
        {
            try
            {
                CommsResult cmd_result;


                var preregister = new Phocus.PhocusCore.Commands.Configuration.ScriptLoad(1,
                    Properties.Resources.Pre_reg, "/");
                var postregister = new Phocus.PhocusCore.Commands.Configuration.ScriptLoad(2,
                    Properties.Resources.Post_reg, "/");
                var shutdown = new Phocus.PhocusCore.Commands.Configuration.ScriptLoad(3,
                    Properties.Resources.Shutdown, "/");
                var temp = new Phocus.PhocusCore.Commands.Configuration.ScriptLoad(4,
                    "\r\r", "/");




                cmd_result = connectedDevice.SendCommand(preregister, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);
                var cmd_result2 = connectedDevice.SendCommand(postregister, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);
                var cmd_result3 = connectedDevice.SendCommand(shutdown, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);
                var cmd_result4 = connectedDevice.SendCommand(temp, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);

                if (!cmd_result.Success)
                {
                    result.AddMessage(Properties.Resources.sModemScriptsFailed, "pre" + cmd_result.result_line);
                }
                if (!cmd_result2.Success)
                {
                    result.AddMessage(Properties.Resources.sModemScriptsFailed, "post" + cmd_result2.result_line);
                }
                if (!cmd_result3.Success)
                {
                    result.AddMessage(Properties.Resources.sModemScriptsFailed, "shutdown" + cmd_result3.result_line);
                }
                if (!cmd_result4.Success)
                {
                    result.AddMessage(Properties.Resources.sModemScriptsFailed, "temp" + cmd_result4.result_line);
                }
            }
            catch (Exception exc)
            {
                Utilities.Log.Message("Scripts", exc.Message);
                result.AddMessage("Scripts", exc.Message);
                result.Success = false;
            }
        }

        /// <summary>
        /// Sends the epoch, COR and HTTP settings for the "hyQ" variants to every connected unit.
        /// It takes no DeviceLock and does not set the readback flag. Failed commands add messages
        /// and the method returns true. An exception, such as one from a null
        /// BroadcastConfiguration, is not caught here and reaches the caller.
        /// </summary>
        public static bool ConfigureHyQ(SydeRexDatabase.Configuration config, ref RoutineResult result)
        {
            foreach (var connectedDevice in Valmebex.SydeRex.Application.Device.Manager.ConnectedDevices)
            {
                var epochConfig = new Valmebex.Phocus.PhocusCore.Commands.Configuration.CFGEpochHyQ("/");
                epochConfig.EpochLength.Value = (int)config.duration;
                epochConfig.OutlierThreshold.Value = 17;
                var sched = config.EpochConfigurations.OrderBy(p => p.start_time.Value.Hour).ElementAtOrDefault(0);
                epochConfig.MaxEpochPerDay.Value = 0;

                var cfgCor = new Phocus.PhocusCore.Commands.Configuration.CFGCorHyQ("/");

                cfgCor.noise_secs.Value = 30;
                cfgCor.radio_secs.Value = 10;

                var httpConfig = new Phocus.PhocusCore.Commands.Configuration.CFGHTTPHYQ("/");

                httpConfig.noise_rate.Value = 2;
                httpConfig.noise_depth.Value = 8;

                httpConfig.radio_rate.Value = 2;
                httpConfig.radio_depth.Value = 4;

                httpConfig.ip_timeout.Value = 60;
                httpConfig.transaction.Value = 60;
                httpConfig.response.Value = 60;
                httpConfig.port.Value = config.BroadcastConfiguration.port.Value;
                httpConfig.domain.Value = config.BroadcastConfiguration.domain;
                // A null or empty path is replaced by a single space; any other path is sent
                // unchanged.
                string path = " ";
                if (config.BroadcastConfiguration.path != null && config.BroadcastConfiguration.path != "")
                {
                    path = config.BroadcastConfiguration.path;
                }
                httpConfig.path.Value = path; // seemed to crash because of empty string


                if (!connectedDevice.SendCommand(epochConfig, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial).Success)
                {
                    result.AddMessage("CFGEpochHyQ", Properties.Resources.sEpochFailed);
                }
                if (!connectedDevice.SendCommand(cfgCor, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial).Success)
                {
                    result.AddMessage("CFGCORHYQ", Properties.Resources.sCfgCorFailed);
                }
                if (!connectedDevice.SendCommand(httpConfig, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial).Success)
                {
                    result.AddMessage("CFGHTTPHYQ", "FAILED");
                }
            }
            return true;
        }

        /// <summary>
        /// Programs the loggers.
        /// </summary>
        /// <param name="Serials">The serials.</param>
        /// <param name="result">The result.</param>
        /// <returns></returns>
        public static bool ProgramLoggers(List<int> Serials, ref RoutineResult result)
        {

            // For each unit, turns auto-readback off, switches to wired mode with auto-wake off,
            // programs each serial through ProgramLogger, and turns auto-wake back on. Messages
            // collect in the shared result: once it holds any message, from this unit or an
            // earlier one, the method returns false after this unit's cleanup and skips the
            // remaining units. An exception is reported and the loop moves on to the next unit.
            foreach (var connectedDevice in Valmebex.SydeRex.Application.Device.Manager.ConnectedDevices)
            {
                // set for each device: the finally below clears it after the previous one
                m_IsRunningReadback = true;
                connectedDevice.DeviceLock.EnterWriteLock();

                // As in ReadbackDevice, mode is filled by the query below and sent back in the
                // finally.
                var mode = new Phocus.PhocusCore.Commands.Mode();

                try
                {
                    // AUTOREADBACK=0;
                    connectedDevice.SendCommand(new Phocus.PhocusCore.Commands.CHG(0), Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);

                    // {MODE?
                    connectedDevice.QueryCommand(mode);
                    var modeWired = new Phocus.PhocusCore.Commands.Mode(Phocus.PhocusCore.Commands.ModeEnum.Wired);

                    connectedDevice.SendCommand(modeWired, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);
                    connectedDevice.SendCommand(new Phocus.PhocusCore.Commands.AutoWake(false), Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);

                    foreach (int serial in Serials)
                    {
                        // CancelReadback lowers this flag, and the rest of the serial list is then
                        // skipped.
                        if (!m_IsRunningReadback)
                        {
                            break;
                        }

                        ProgramLogger(ref result, connectedDevice, serial);
                    }

                    // SET OPTO=0 to restore RF mode
                    connectedDevice.SendCommand(new Phocus.PhocusCore.Commands.AutoWake(true), Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);

                    if (result.HasMessages)
                        return false;
                }
                catch (Exception e)
                {
                    Utilities.Log.Error(TAG, e);
                    result.AddMessage(Properties.Resources.sDevice, e.Message);
                    result.Success = false;
                }
                finally
                {
                    // The restore runs only if the flag is still set, so after a cancel the unit
                    // stays with auto-readback off and in wired mode. The flag is then cleared for
                    // this unit either way.
                    if (m_IsRunningReadback)
                    {
                        // AUTOREADBACK=1;
                        connectedDevice.SendCommand(new Phocus.PhocusCore.Commands.CHG(1), Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);
                        connectedDevice.SendCommand(mode, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);
                    }
                    connectedDevice.DeviceLock.ExitWriteLock();
                    m_IsRunningReadback = false;
                }
            }
            return true;
        }

        /// <summary>
        /// Targets one logger, wakes it, sets its clock to the current time, writes the
        /// configuration to it, and keeps it awake. Failures are keyed by the serial in
        /// hexadecimal, so 255 becomes "FF". The target result is checked only after a successful
        /// wake, so a failed target followed by a failed wake reports only "not in range", as
        /// exceptions do.
        /// </summary>
        private static void ProgramLogger(ref RoutineResult result, PhocusDevice connectedDevice, int item)
        {
            var logger_result = new CommsResult();

            try
            {
                // TARG:%u
                var target = new Phocus.PhocusCore.Commands.Target(item);

                logger_result = connectedDevice.SendCommand(target, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);

                // WAKEUP!
                var wakeup = connectedDevice.SendCommand(new Phocus.PhocusCore.Commands.Wake(), Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);

                if (wakeup.Success)
                {
                    // RTC:%d/%d/%d,%d:c:%d:%02d:%d ; update with current date/time
                    var rtc = new Phocus.PhocusCore.Commands.RTC(Phocus.PhocusCore.Commands.RTC.RTCEnum.Set, "");
                    var rtcResult = connectedDevice.SendCommand(rtc, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);

                    // CFG:0;
                    var cfg = new Phocus.PhocusCore.Commands.Configuration.CFGWrite();
                    var cfgResult = connectedDevice.SendCommand(cfg, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);

                    // StayAwake is sent after the clock and configuration writes, whatever their
                    // results were.
                    connectedDevice.SendCommand(new Phocus.PhocusCore.Commands.StayAwake(), Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);

                    if (!logger_result.Success)
                    {
                        result.AddMessage(item.ToString("X"), Properties.Resources.sFailedToTarget);
                    }

                    if (!rtcResult.Success)
                    {
                        result.AddMessage(item.ToString("X"), Properties.Resources.sRTCFailed);
                    }

                    if (!cfgResult.Success)
                    {
                        result.AddMessage(item.ToString("X"), Properties.Resources.sCFGFailed);
                    }
                }
                else
                {
                    result.AddMessage(item.ToString("X"), Properties.Resources.sLoggerNotInRange);
                }
            }
            catch (Exception e)
            {
                Utilities.Log.Error(TAG, e);
                result.AddMessage(item.ToString("X"), Properties.Resources.sLoggerNotInRange);
            }
        }

        /// <summary>
        /// Programs the modem configuration.
        /// </summary>
        /// <param name="ModemConfig">The modem configuration.</param>
        /// <param name="result">The result.</param>
        /// <param name="config">The product configuration key.</param>
        /// <returns></returns>
        public static bool ProgramModemConfig(PhocusDevice connectedDevice, SydeRexDatabase.BroadcastConfiguration ModemConfig, ref RoutineResult result, string config)
        {
            // Resets the unit's modem configuration. Only if the reset succeeds does it send time
            // sync, modem numbers, report schedule, retries, daily report and HTTP settings built
            // from ModemConfig and the product key. A failed reset returns true with no message.
            // An exception, including one from a null ModemConfig, adds a message, clears
            // result.Success and returns false; failed commands otherwise only add messages.
            var modemCmd = new Phocus.PhocusCore.Commands.Configuration.CFGMDMReset("/");

            var clearResult = connectedDevice.SendCommand(modemCmd, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);

            if (clearResult.Success)
            {
                try
                {
                    // Both values are read before any command is built, so a missing value aborts
                    // the whole modem step through the catch.
                    int dst_adjust = ModemConfig.dst_adjust.Value;
                    DateTime dst_date = ModemConfig.dst_date.Value;

                    var sync = new Phocus.PhocusCore.Commands.Configuration.CFGSync("/");
                    sync.domain.Value = "api.valmebex.example";
                    sync.dst_adjust.Value = dst_adjust;
                    // Only the whole hours of the current UTC offset are sent, so +05:30 becomes 5
                    // and -03:30 becomes -3.
                    sync.offset.Value = System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours;
                    sync.day.Value = dst_date.Day;
                    sync.month.Value = dst_date.Month;
                    // "yy" gives the last two digits of the year, which are parsed back to a
                    // number: 2031 gives 31, and 2005 gives "05", which parses to 5.
                    sync.year.Value = int.Parse(dst_date.ToString("yy"));
                    CommsResult syncResult = connectedDevice.SendCommand(sync, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);

                    if (!syncResult.Success)
                    {
                        result.AddMessage(Properties.Resources.sCFGSync, syncResult.result_line);
                    }

                    var cfgModem = new Phocus.PhocusCore.Commands.Configuration.CFGMDM("/")
                    {
                        host_no =
                        {
                            Value = ModemConfig.host_phone
                        },
                        alarm_no =
                        {
                            Value = ModemConfig.alarm_phone
                        },
                        roaming_reg_timeout =
                        {
                            Value = 60
                        },
                        home_reg_timeout =
                        {
                            Value = 300
                        },
                        comm_no =
                        {
                            Value = ModemConfig.commission_number
                        }
                    };

                    // report_type is the numeric type value cast to a character, so 83 becomes
                    // "S". period is day_of_broadcast cast to int, and the first transmission date
                    // is split into day, month and two-digit year.
                    var schedule = new Phocus.PhocusCore.Commands.Configuration.CFGMDMSCH("/")
                    {
                        report_type =
                        {
                            Value = ((char) ModemConfig.type.Value).ToString()
                        },
                        period =
                        {
                            Value = (int) ModemConfig.day_of_broadcast.Value
                        },
                        day =
                        {
                            Value = ModemConfig.first_transmission.Value.Day
                        },
                        month =
                        {
                            Value = ModemConfig.first_transmission.Value.Month
                        },
                        year =
                        {
                            Value = int.Parse(ModemConfig.first_transmission.Value.ToString("yy"))
                        }
                    };

                    // HTTP and SMS are exclusive: exactly one of the two flags is set.
                    if (ModemConfig.http_checked.Value)
                    {
                        schedule.http.Value = true;
                        schedule.sms.Value = false;
                    }
                    else
                    {
                        schedule.http.Value = false;
                        schedule.sms.Value = true;
                    }

                    var retry = new Phocus.PhocusCore.Commands.Configuration.CFGMDMRetry("/")
                    {
                        retries =
                        {
                            Value = ModemConfig.retry_attempts.Value
                        },
                        delay_mins =
                        {
                            Value = ModemConfig.retry_delay.Value
                        }
                    };

                    var report = new Phocus.PhocusCore.Commands.Configuration.CFGReport("/")
                    {
                        enable =
                        {
                            Value = true
                        }
                    };

                    // The report hour is the configured hour shifted forward and wrapped with %
                    // 24. "P3M" adds 3 and uses a 60-minute period; every other key adds 1 and
                    // uses 120. For a report time of 22:40, "P3M" gives hour 1 and "PRE3" gives
                    // 23, with minute 40 in both.
                    switch (config)
                    {
                        case "PRE3":
                            report.hour.Value = (ModemConfig.report_time.Hour + 1) % 24;
                            report.minute.Value = ModemConfig.report_time.Minute;
                            report.period_min.Value = 120;
                            break;
                        case "P3M":
                            report.hour.Value = (ModemConfig.report_time.Hour + 3) % 24;
                            report.minute.Value = ModemConfig.report_time.Minute;
                            report.period_min.Value = 60;

                            break;
                        default:
                            report.hour.Value = (ModemConfig.report_time.Hour + 1) % 24;
                            report.minute.Value = ModemConfig.report_time.Minute;
                            report.period_min.Value = 120;
                            break;
                    }

                    // The HTTP timeouts are fixed at 60 for every key.
                    var http = new Phocus.PhocusCore.Commands.Configuration.CFGHTTP("/");

                    http.ip_timeout.Value = 60;
                    http.transaction.Value = 60;
                    http.response.Value = 60;

                    http.port.Value = ModemConfig.port.Value;
                    http.domain.Value = "api.valmebex.example";

                    // A null or empty path becomes a single space; any other path is sent as
                    // stored.
                    string path = " ";
                    if (ModemConfig.path != null && ModemConfig.path != "")
                    {
                        path = ModemConfig.path;
                    }

                    http.path.Value = path; // seemed to crash because of empty string

                    // The four E3M keys share rates of 2, depths of 8 and 4, and the fixed domain
                    // set above. "PRE3" and "P3M" fall to default, which uses rate 1 and depth 12
                    // and replaces the domain with ModemConfig.domain.
                    switch (config)
                    {
                        case "E3M FM":
                            http.noise_rate.Value = 2;
                            http.noise_depth.Value = 8;

                            http.radio_rate.Value = 2;
                            http.radio_depth.Value = 4;
                            break;
                        case "E3M AM":
                            http.noise_rate.Value = 2;
                            http.noise_depth.Value = 8;

                            http.radio_rate.Value = 2;
                            http.radio_depth.Value = 4;
                            break;
                        case "E3M FM hyQ":
                            http.noise_rate.Value = 2;
                            http.noise_depth.Value = 8;

                            http.radio_rate.Value = 2;
                            http.radio_depth.Value = 4;
                            break;
                        case "E3M AM hyQ":
                            http.noise_rate.Value = 2;
                            http.noise_depth.Value = 8;

                            http.radio_rate.Value = 2;
                            http.radio_depth.Value = 4;
                            break;
                        default:
                            http.noise_rate.Value = 1;
                            http.noise_depth.Value = 12;

                            http.radio_rate.Value = 1;
                            http.radio_depth.Value = 12;
                            http.domain.Value = ModemConfig.domain;
                            break;
                    }


                    // Commands are sent in a fixed order, with the HTTP reset immediately before
                    // the HTTP settings. Results are checked afterwards, and only the modem,
                    // schedule, retry and report results produce messages.
                    var cfgModemResult = connectedDevice.SendCommand(cfgModem, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);
                    var scheduleResult = connectedDevice.SendCommand(schedule, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);
                    var retryResult = connectedDevice.SendCommand(retry, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);

                    var reportResult = connectedDevice.SendCommand(report, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);
                    connectedDevice.SendCommand(new Phocus.PhocusCore.Commands.Configuration.CFGHTTPReset("/"), Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);
                    connectedDevice.SendCommand(http, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);



                    if (!cfgModemResult.Success)
                    {
                        result.AddMessage(Properties.Resources.sModemConfigFailed, Properties.Resources.sConfig + " - " + cfgModemResult.result_line);
                    }
                    if (!scheduleResult.Success)
                    {
                        result.AddMessage(Properties.Resources.sModemConfigFailed, Properties.Resources.sModemSchedule);
                    }
                    if (!retryResult.Success)
                    {
                        result.AddMessage(Properties.Resources.sModemConfigFailed, Properties.Resources.sRetryConfig);
                    }
                    if (!reportResult.Success)
                    {
                        result.AddMessage(Properties.Resources.sModemConfigFailed, Properties.Resources.sReport);
                    }
                }
                catch (Exception exc)
                {
                    Utilities.Log.Message("ModemCFG", exc.Message);
                    result.AddMessage("ModemCFG", exc.Message);
                    result.Success = false;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Resets the time.
        /// </summary>
        private static void ResetTime()
        {
        }

        /// <summary>
        /// Visibles the loggers.
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<int> VisibleLoggers()
        {
            // For each unit, under its write lock, saves the current mode, switches to wired, runs
            // Find, and sends the saved mode back. The HashSet merges serials from all units, so a
            // logger seen by two units appears once. A unit whose Find fails adds nothing, and an
            // exception is logged without stopping the scan.
            var LoggersInRange = new HashSet<int>();

            foreach (var connectedDevice in Valmebex.SydeRex.Application.Device.Manager.ConnectedDevices)
            {
                connectedDevice.DeviceLock.EnterWriteLock();
                try
                {
                    var mode = new Phocus.PhocusCore.Commands.Mode();
                    connectedDevice.QueryCommand(mode);
                    var modeWired = new Phocus.PhocusCore.Commands.Mode(Phocus.PhocusCore.Commands.ModeEnum.Wired);
                    connectedDevice.SendCommand(modeWired, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);


                    var find = new Phocus.PhocusCore.Commands.Find();
                    var result = connectedDevice.QueryCommand(find);

                    if (result.Success)
                    {
                        // UnionWith adds only serials not already in the set.
                        LoggersInRange.UnionWith(find.LoggersInRange);
                    }

                    connectedDevice.SendCommand(mode, Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat.Serial);
                }
                catch (Exception e)
                {
                    Utilities.Log.Error(TAG, e);
                }
                finally
                {

                    connectedDevice.DeviceLock.ExitWriteLock();
                }
            }

            return LoggersInRange;
        }

        /// <summary>
        /// The connected device
        /// </summary>
        private HashSet<PhocusDevice> m_ConnectedDevices = new HashSet<PhocusDevice>();

        /// <summary>
        /// The locker
        /// </summary>
        private ReaderWriterLockSlim locker = new ReaderWriterLockSlim();

        /// <summary>
        /// The m is running readback
        /// </summary>
        private static bool m_IsRunningReadback;
        /// <summary>
        /// Exposes the shared flag m_IsRunningReadback. It is raised by ReadBack, Program and
        /// ProgramLoggers while they work, and lowered when they finish or when CancelReadback is
        /// called.
        /// </summary>
        public static bool RunningReadBack
        {
            get { return m_IsRunningReadback; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is connected.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is connected; otherwise, <c>false</c>.
        /// </value>
        public bool isDeviceConnected
        {
            get
            {
                if (m_ConnectedDevices.Count() > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Gets the connected devices.
        /// </summary>
        /// <value>
        /// The connected devices.
        /// </value>
        public IEnumerable<PhocusDevice> ConnectedDevices
        {
            get
            {
                 // Returns an array copied under the read lock, so callers can iterate it while
                 // units are added or removed. Changes made after this point do not appear in the
                 // copy.
                 locker.EnterReadLock();
                 var connectedDevices = m_ConnectedDevices.ToArray();
                 locker.ExitReadLock();

                return connectedDevices;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Device"/> class.
        /// </summary>
        public Device()
        {

        }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public void Start()
        {
            // Only schedules the additions: each found unit is added on its own task, so
            // ConnectedDevices may still be empty right after Start returns.
            ScanForConnectedDevices();
        }

        /// <summary>
        /// Scans for connected devices.
        /// </summary>
        private void ScanForConnectedDevices()
        {
            // Finds modules by the VID and PID constants and wraps each in a PhocusDevice. The
            // insert runs under the write lock and skips any unit whose DeviceSerial is already
            // present, so a unit also reported by the attach handler is kept only once. No
            // connected message is posted for units found this way.
            var devices = CommsAdaptor.FindCommsModules(PhocusDevice.PHOCUS3_VID, PhocusDevice.PHOCUS3_PID);

            foreach (var comsModule in devices)
            {
                CommsModule commsModule = new CommsModule(comsModule.CommsPort, comsModule.DeviceSerial);

                var device = new PhocusDevice(commsModule);

                var t = new Task(() =>
                {
                    this.locker.EnterWriteLock();
                    if (this.m_ConnectedDevices.All(l => l.DeviceSerial != device.DeviceSerial))
                    {
                        this.m_ConnectedDevices.Add(device);
                    }
                    this.locker.ExitWriteLock();
                });

                t.Start();


            }
        }

        /// <summary>
        /// Registers for device change.
        /// </summary>
        /// <param name="hRecipent">The h recipent.</param>
        /// <returns></returns>
        public bool RegisterForDeviceChange(IntPtr hRecipent)
        {
            // Each call subscribes both handlers once more, and ClearDeviceHandlers removes one
            // subscription of each, so calls should be paired to avoid handling an event twice.
            CommsAdaptor.USBDeviceAttached += m_ConnectedDevice_Connected;
            CommsAdaptor.USBDeviceRemoved += m_ConnectedDevice_Disconnected;
            return CommsAdaptor.RegisterForDeviceChange(hRecipent);
        }

        /// <summary>
        /// Clears the device handlers.
        /// </summary>
        public void ClearDeviceHandlers()
        {
            CommsAdaptor.USBDeviceAttached -= m_ConnectedDevice_Connected;
            CommsAdaptor.USBDeviceRemoved -= m_ConnectedDevice_Disconnected;
            CommsAdaptor.ClearUSBHandlers();
        }

        /// <summary>
        /// Stops the specified stop devices.
        /// </summary>
        /// <param name="stopDevices">if set to <c>true</c> [stop devices].</param>
        public void Stop(bool stopDevices)
        {
            // With false, nothing happens. With true, every unit is closed and removed on a
            // background task that Stop does not wait for. The list copy is needed because
            // RemoveDevice deletes from the set being walked, and changing a HashSet during
            // enumeration throws.
            if (stopDevices)
            {
                var t = new Task(() =>
                {
                    locker.EnterWriteLock();
                    foreach (var device in m_ConnectedDevices.ToList())
                    {
                        RemoveDevice(device);
                    }
                    locker.ExitWriteLock();
                });
                t.Start();
            }
        }

        /// <summary>
        /// Registers the windows messages handler.
        /// </summary>
        /// <param name="hwnd">The HWND.</param>
        /// <param name="msg">The MSG.</param>
        /// <param name="wParam">The w param.</param>
        /// <param name="lParam">The l param.</param>
        public void RegisterWindowsMessagesHandler(IntPtr hwnd, Int32 msg, IntPtr wParam, IntPtr lParam)
        {
            CommsAdaptor.RegisterWindowsMessagesHandler(hwnd, msg, wParam, lParam);
        }

        /// <summary>
        /// Handles the Connected event of the m_Manager control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DeviceEventArgs"/> instance containing the event data.</param>
        private void m_ConnectedDevice_Connected(object sender, DeviceEventArgs e)
        {
            // Runs on a task. The COM port is looked up by the serial from the event, and the
            // event is dropped when no port is found. The connected message is posted for every
            // event that has a port, even when a unit with that serial was already in the set, and
            // it is posted while the write lock is still held.
            var t = new Task(() =>
            {
                var port = CommsAdaptor.FindComPortBySerial(PhocusDevice.PHOCUS3_VID, PhocusDevice.PHOCUS3_PID, e.DeviceSerial);

                if (!String.IsNullOrWhiteSpace(port))
                {
                    CommsModule commsModule = new CommsModule(port, e.DeviceSerial);

                    var device = new PhocusDevice(commsModule);



                    locker.EnterWriteLock();

                    if (this.m_ConnectedDevices.All(l => l.DeviceSerial != device.DeviceSerial))
                    {
                        this.m_ConnectedDevices.Add(device);
                    }

                    Mediator.PostMessage(MessageKeys.LoggerConnected, new ConnectionArgs(device));

                    locker.ExitWriteLock();
                }
            });

            t.Start();
        }

        /// <summary>
        /// Handles the Disconnected event of the device control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DeviceEventArgs"/> instance containing the event data.</param>
        private void m_ConnectedDevice_Disconnected(object sender, DeviceEventArgs e)
        {
            var t = new Task(() =>
            {
                locker.EnterWriteLock();

                // The unit is matched by DeviceSerial under the write lock. RemoveDevice ignores
                // null, so an unknown serial changes nothing.
                var deviceToRemove = m_ConnectedDevices.FirstOrDefault(d => d.DeviceSerial == e.DeviceSerial);

                RemoveDevice(deviceToRemove);

                locker.ExitWriteLock();

            });

            t.Start();
        }

        /// <summary>
        /// Removes the device.
        /// </summary>
        /// <param name="deviceToRemove">The device to remove.</param>
        private void RemoveDevice(PhocusDevice deviceToRemove)
        {
            // Takes no lock itself; both callers hold the write lock around it. It closes the
            // connection before removing the unit and posting LoggerDisconnected.
            if (deviceToRemove != null)
            {
                deviceToRemove.CloseConnection();
                m_ConnectedDevices.Remove(deviceToRemove);

                Mediator.PostMessage(MessageKeys.LoggerDisconnected, new ConnectionArgs(deviceToRemove));
            }
        }

        /// <summary>
        /// Reads the device configuration.
        /// </summary>
        public static Valmebex.SydeRex.SydeRexDatabase.Configuration ReadDeviceConfig()
        {
            // Builds a Configuration from the first connected unit only: the return inside the
            // loop ends it after one pass, and with no units it returns null. Survey mode, read
            // from the schedule flags, decides duration 2700 or 900 and threshold 26 or 8. Apart
            // from the FM frequency, any failure to read or parse a value throws out of this
            // method.
            foreach (var connectedDevice in Valmebex.SydeRex.Application.Device.Manager.ConnectedDevices)
            {
                Valmebex.SydeRex.SydeRexDatabase.Configuration config = new SydeRexDatabase.Configuration();

                var cmd_result = connectedDevice.QueryCommand(new Phocus.PhocusCore.Commands.Configuration.ConfigCommand("/"));
                var mdmResult = connectedDevice.QueryCommand(new Phocus.PhocusCore.Commands.Configuration.CFGMDM("/"));
                var comsResult = connectedDevice.QueryCommand(new Phocus.PhocusCore.Commands.Configuration.CommsConfig("/"));
                var schedResult = connectedDevice.QueryCommand(new Phocus.PhocusCore.Commands.Configuration.ConfigSchedule("/"));


                CommsResult corResult = connectedDevice.QueryCommand(new Phocus.PhocusCore.Commands.Configuration.CFGCor("/"));

                config.name = cmd_result.ResultData["NAME"];
                // auto_readback is true only for the exact text "3", the same test ReadBack uses
                // before reconfiguring.
                config.auto_readback =  comsResult.ResultData["AUTO DOWNLOAD THRESH"] == "3";
                config.survey_mode = schedResult.ResultData["FLAGS"].Contains("RUN_ALL");
                config.duration = config.survey_mode.Value ? 2700 : 900;
                config.max_seconds_histogram = long.Parse(cmd_result.ResultData["MAX SECS/HIST"]);
                config.threshold = config.survey_mode.Value ? 26 : 8;

                // Three epoch entries are always created, pairing EPOCH 1 to 3 with the thresholds
                // TH2 to TH4.
                config.EpochConfigurations.Add(new SydeRexDatabase.EpochConfiguration()
                {
                    start_time = DateTime.Parse(cmd_result.ResultData["EPOCH 1"]),
                    Threshold = int.Parse(cmd_result.ResultData["TH2"])
                });
                config.EpochConfigurations.Add(new SydeRexDatabase.EpochConfiguration()
                {
                    start_time = DateTime.Parse(cmd_result.ResultData["EPOCH 2"]),
                    Threshold = int.Parse(cmd_result.ResultData["TH3"])
                });
                config.EpochConfigurations.Add(new SydeRexDatabase.EpochConfiguration()
                {
                    start_time = DateTime.Parse(cmd_result.ResultData["EPOCH 3"]),
                    Threshold = int.Parse(cmd_result.ResultData["TH4"])
                });

                config.DrivebyConfiguration = new SydeRexDatabase.DrivebyConfiguration();

                // The DRIVEBY flag decides whether the drive-by times and days are read at all.
                config.DrivebyConfiguration.enabled = schedResult.ResultData["FLAGS"].Contains("DRIVEBY");

                if (config.DrivebyConfiguration.enabled.Value)
                {
                    config.DrivebyConfiguration.start_time = DateTime.Parse(cmd_result.ResultData["DRIVE-BY START"]);
                    config.DrivebyConfiguration.end_time = DateTime.Parse(cmd_result.ResultData["DRIVE-BY END"]);

                    // The interval is set to 5 rather than read from the unit.
                    config.DrivebyConfiguration.interval = 5;

                    // The first space-separated token is parsed as hexadecimal, written out in
                    // binary, and parsed back from binary, which gives the same number: "1F"
                    // becomes 31, then "11111", then 31 again.
                    var dayString = Convert.ToString(Convert.ToInt32(cmd_result.ResultData["DRIVE-BY DAYS"].Split(' ').First(), 16), 2);
                    config.DrivebyConfiguration.days = Convert.ToInt32(dayString, 2);
                }
                else
                {
                    // Without the DRIVEBY flag, no drive-by configuration is attached.
                    config.DrivebyConfiguration = null;
                }

                config.BroadcastConfiguration = new SydeRexDatabase.BroadcastConfiguration();
                config.BroadcastConfiguration.host_phone = mdmResult.ResultData["HOST NUMBER"];
                config.BroadcastConfiguration.commission_number = mdmResult.ResultData["COMM NUMBER"];
                // As in ConfigureCommsDevices, only the first space-separated token of the delay
                // is parsed; here a failure throws instead of falling back to 0.
                config.BroadcastConfiguration.commission_delay = int.Parse(comsResult.ResultData["COMMISSIONING DELAY"].Split(' ').First());
                // The start date must match "dd/MM/yy" exactly under the invariant culture:
                // two-digit day, month and year separated by slashes, so a day without its leading
                // zero fails to parse.
                config.BroadcastConfiguration.first_transmission = DateTime.ParseExact(mdmResult.ResultData["TX START DATE"], "dd/MM/yy", System.Globalization.CultureInfo.InvariantCulture);
                config.BroadcastConfiguration.http_checked = mdmResult.ResultData["TX FLAGS"].Contains("HTTP");

                try
                {
                    // The text before the first 'x' is trimmed and parsed as Int16. Any failure,
                    // such as a missing entry or non-numeric text, sets the frequency to 0.
                    config.BroadcastConfiguration.frequency = Int16.Parse(cmd_result.ResultData["FM FREQUENCY"].Split('x').First().Trim());
                }
                catch
                {
                    config.BroadcastConfiguration.frequency = 0;
                }


                return config;
            }
            return null;
        }

    }
}
