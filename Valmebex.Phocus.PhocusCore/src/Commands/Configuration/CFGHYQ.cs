/*
 * Declares the CFGHYQ command with no fields and no OnParse override, so it depends entirely on
 * PhocusCommand behaviour.
 */
using Valmebex.Phocus.PhocusCore.Fields;

namespace Valmebex.Phocus.PhocusCore.Commands.Configuration
{
    public class CFGHYQ : PhocusCommand
    {
        private const string COMMAND = "CFGHYQ";

        public CFGHYQ(string strSendPrefix = "")
            : base(CFGHYQ.COMMAND, strSendPrefix)
        {
        }
    }
}
