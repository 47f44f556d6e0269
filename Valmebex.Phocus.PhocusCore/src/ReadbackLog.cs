using Valmebex.Utilities;

namespace Valmebex.Phocus.PhocusCore
{
    public static class ReadbackLog
    {
        /// <summary>
        /// Writes the readback report of a logger to the log.
        /// </summary>
        public static void LogMessage(string title, string report)
        {
            Log.Message(title, string.IsNullOrEmpty(report) ? "(no report)" : report);
        }
    }
}
