using System;
using System.Collections.Generic;

namespace Valmebex.Phocus.PhocusCore.Commands
{
    /// <summary>
    /// Lists the loggers in radio range of the comms device, one reply line each: LOGGER n: hex id
    /// </summary>
    public class Find : PhocusCommand
    {
        private const string COMMAND = "FIND";
        private const string LOGGER = "LOGGER ";

        public List<int> LoggersInRange { get; private set; }

        public Find()
            : base(COMMAND, "/")
        {
            LoggersInRange = new List<int>();
        }

        protected override bool OnParse(Dictionary<string, string> commandResult)
        {
            LoggersInRange.Clear();
            foreach (KeyValuePair<string, string> p in commandResult)
            {
                if (p.Key.StartsWith(LOGGER))
                {
                    LoggersInRange.Add(Convert.ToInt32(p.Value, 16));
                }
            }
            return true;
        }
    }
}
