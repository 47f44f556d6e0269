using System.Collections.Generic;
using Valmebex.SydeRex.SydeRexDatabase;

namespace Valmebex.SydeRex.Foundation
{
    public interface IPhocusRoutine
    {
        bool Program(List<int> LoggerSerials, Configuration config, ref Valmebex.Data.RoutineResult result);
        bool ProgramLoggers(List<int> LoggerSerials, ref Valmebex.Data.RoutineResult result);
        bool DownloadLoggers(string Username, string Password, List<int> LoggerSerials, System.DateTime From, System.DateTime To, ref Valmebex.Data.RoutineResult result);
        string UploadLoggers(string Username, string Password);
        bool CanAuto();
        bool DisplayModem();
    }
}
