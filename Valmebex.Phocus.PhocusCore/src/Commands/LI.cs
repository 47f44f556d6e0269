using System;
using System.Collections.Generic;

namespace Valmebex.Phocus.PhocusCore.Commands
{
    /// <summary>
    /// Asks the comms device ("/") or the targeted logger ("") who it is; the reply gives its version (VERSION: major.minor)
    /// </summary>
    public class LI : PhocusCommand
    {
        private const string COMMAND = "LI";
        private const string VERSION = "VERSION";

        public Version DeviceVersion { get; private set; }

        public LI(string strSendPrefix)
            : base(COMMAND, strSendPrefix)
        {
            DeviceVersion = new Version(0, 0);
        }

        protected override bool OnParse(Dictionary<string, string> commandResult)
        {
            string value;
            Version version;
            if (commandResult.TryGetValue(VERSION, out value) && Version.TryParse(value.Split(' ')[0], out version))
            {
                DeviceVersion = version;
                return true;
            }
            return false;
        }
    }
}
