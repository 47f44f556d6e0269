/*
 * Carries out logger routines through the device held by Application.Device; programming is passed
 * to the device, while downloading and uploading just return false and an empty string.
 */
using Valmebex.SydeRex.Application;
using Valmebex.Data;
using System.Collections.Generic;
using Valmebex.SydeRex.SydeRexDatabase;


namespace Valmebex.SydeRex.Foundation
{
    public class LocalRoutine : IPhocusRoutine
    {
        bool IPhocusRoutine.Program(List<int> LoggerSerials, Configuration config, ref RoutineResult result)
        {
            DrivebyConfiguration drivebyConf = config.DrivebyConfiguration;
            BroadcastConfiguration broadcastConf = config.BroadcastConfiguration;
            // Commissioning delay used when the configuration has no broadcast part; otherwise
            // that part's commission_delay is used.
            int delay = 5;
            if (broadcastConf != null)
            {
                delay = broadcastConf.commission_delay.Value;
            }
            // LoggerSerials is not passed on; the device gets the whole configuration, its
            // drive-by part, whether the name contains "E", and the delay.
            return Application.Device.Program(config, drivebyConf, config.name.Contains("E"), ref result, delay);
        }

        bool IPhocusRoutine.ProgramLoggers(List<int> LoggerSerials, ref RoutineResult result)
        {
            return Application.Device.ProgramLoggers(LoggerSerials, ref result);
        }

        bool IPhocusRoutine.DownloadLoggers(string Username, string Password, List<int> LoggerSerials, System.DateTime From, System.DateTime To, ref RoutineResult result)
        {
            return false;
        }

        string IPhocusRoutine.UploadLoggers(string Username, string Password)
        {
            return "";
        }

        bool IPhocusRoutine.CanAuto() { return Application.Device.CanAutoReadback(); }
        bool IPhocusRoutine.DisplayModem() { return Application.Device.CanDisplayModem(); }

    }
}
