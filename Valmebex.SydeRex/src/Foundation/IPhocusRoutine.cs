/*
 * Declares the operations a logger routine offers, implemented once for a locally attached device
 * and once for the remote service; each implementation returns false or an empty result for
 * operations it does not perform.
 */
using System;
using System.Collections.Generic;
using Valmebex.Data;
using Valmebex.SydeRex.SydeRexDatabase;

namespace Valmebex.SydeRex.Foundation
{
    public interface IPhocusRoutine
    {
        //Needed for remote
        bool Program(List<int> LoggerSerials, Configuration config, ref RoutineResult result);

        //Needed for local
        bool ProgramLoggers(List<int> LoggerSerials, ref RoutineResult result);

        //Needed for remote
        bool DownloadLoggers(string Username, string Password, List<int> LoggerSerials, DateTime From, DateTime To, ref RoutineResult result);

        //Needed for remote
        string UploadLoggers(string Username, string Password);

        bool CanAuto();

        //Can use modem
        bool DisplayModem();
    }
}
