/*
 * Describes the CFGCLEAR command, which has no fields and defaults to the "/" comms prefix, so its
 * text is "/CFGCLEAR"; OnParse accepts any reply without reading it.
 */
using System;
using System.Collections.Generic;
using Valmebex.Phocus.PhocusCore.Fields;

namespace Valmebex.Phocus.PhocusCore.Commands.Configuration
{
    public class CFGClear : PhocusCommand
    {
        private const String COMMAND = "CFGCLEAR";

        public CFGClear(String strSendPrefix = PhocusCommand.COMMS_PREFIX)
            : base(COMMAND, strSendPrefix, PhocusCommand.RECEIVE_PREFIX)
        {
        }

        protected override bool OnParse(Dictionary<string, string> commandResult)
        {
            return true;
        }
    }
}
