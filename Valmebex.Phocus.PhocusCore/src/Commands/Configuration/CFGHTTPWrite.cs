/*
 * Describes the CFGHTTPWRITE command, which has no fields and uses the default empty send prefix,
 * so it renders as just "CFGHTTPWRITE"; OnParse returns true without reading the reply.
 */
using System;
using System.Collections.Generic;

namespace Valmebex.Phocus.PhocusCore.Commands.Configuration
{
    public class CFGHTTPWrite : PhocusCommand
    {
        private const String COMMAND = "CFGHTTPWRITE";

        public CFGHTTPWrite(String strSendPrefix = PhocusCommand.SEND_PREFIX)
            : base(COMMAND, strSendPrefix, PhocusCommand.RECEIVE_PREFIX)
        {
        }

        protected override bool OnParse(System.Collections.Generic.Dictionary<string, string> commandResult)
        {
            return true;
        }
    }
}
