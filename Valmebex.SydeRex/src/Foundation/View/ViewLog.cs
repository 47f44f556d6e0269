using System;
using Valmebex.Utilities;

namespace Valmebex.SydeRex.Foundation.View
{
    /// <summary>
    /// Static logger for the views: writes an error with its exception to the program's log.
    /// </summary>
    public static class ViewLog
    {
        private const string TAG = "View";

        public static void Out(string message, Exception ex)
        {
            Log.Error(TAG, message, ex);
        }
    }
}
