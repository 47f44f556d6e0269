/*
 * Describes the CFGHTTPRESET command, which carries no fields and defaults to the "/" comms
 * prefix, giving "/CFGHTTPRESET" as its text; OnParse accepts any reply without reading it.
 */
using System;
using System.Collections.Generic;

namespace Valmebex.Phocus.PhocusCore.Commands.Configuration
{
    public class CFGHTTPReset : PhocusCommand
    {
        private const String COMMAND = "CFGHTTPRESET";

        public CFGHTTPReset(String strSendPrefix = PhocusCommand.COMMS_PREFIX)
            : base(COMMAND, strSendPrefix, PhocusCommand.RECEIVE_PREFIX)
        {
        }

        protected override bool OnParse(System.Collections.Generic.Dictionary<string, string> commandResult)
        {
            return true;
        }
    }
}
