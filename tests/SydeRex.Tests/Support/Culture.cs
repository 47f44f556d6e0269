using System;
using System.Globalization;
using System.Threading;

namespace SydeRex.Tests.Support
{
    // Runs a step under the named culture and puts the thread's culture back afterwards.
    public static class Culture
    {
        public static void Run(string name, Action action)
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo(name);
                action();
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }
    }
}
