using System.Collections.Generic;

namespace Valmebex.Phocus.PhocusCore.Commands
{
    /// <summary>
    /// Requests the comms device to download the records of the targeted logger into its record store
    /// </summary>
    public class RecDL : PhocusCommand
    {
        private const string COMMAND = "RECDL";
        private const string REPORT = "REPORT";

        /// <summary>
        /// Gets the download report of the reply; null if it has none.
        /// </summary>
        public string Report { get; private set; }

        public RecDL()
            : base(COMMAND, "/")
        {
        }

        protected override bool OnParse(Dictionary<string, string> commandResult)
        {
            string value;
            Report = commandResult.TryGetValue(REPORT, out value) ? value : null;
            return true;
        }
    }
}
