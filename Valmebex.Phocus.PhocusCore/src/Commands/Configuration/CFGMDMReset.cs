/*
 * Describes the CFGMDMRESET command, which has no fields and defaults to the "/" comms prefix,
 * giving "/CFGMDMRESET" as its text; OnParse accepts any reply without reading it.
 */
using System;
using System.Collections.Generic;

namespace Valmebex.Phocus.PhocusCore.Commands.Configuration
{
    public class CFGMDMReset : PhocusCommand
    {
        private const String COMMAND = "CFGMDMRESET";

        public CFGMDMReset(String strSendPrefix = PhocusCommand.COMMS_PREFIX)
            : base(COMMAND, strSendPrefix, PhocusCommand.RECEIVE_PREFIX)
        {
        }

        protected override bool OnParse(System.Collections.Generic.Dictionary<string, string> commandResult)
        {
            return true;
        }
    }
}
