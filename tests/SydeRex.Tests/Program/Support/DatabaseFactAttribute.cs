using System.Runtime.InteropServices;
using Xunit;

namespace SydeRex.Tests.Program.Support
{
    // A test that needs the database: no served System.Data.SQLite package ships a Linux arm64 native library,
    // so there it is skipped; everywhere else it runs.
    public sealed class DatabaseFactAttribute : FactAttribute
    {
        public DatabaseFactAttribute()
        {
            if (RuntimeInformation.OSArchitecture == Architecture.Arm64 && RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                Skip = "No served System.Data.SQLite package has a Linux arm64 native library (SQLite.Interop.dll)";
        }
    }
}
