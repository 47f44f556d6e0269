/*
 * Describes the CFGMDMRETRY configuration command as two integers, retries then delay_mins, sent
 * in that order. With values rendering as 3 and 5 the ForceAll text is "CFGMDMRETRY=3,5"; OnParse
 * accepts replies without reading them.
 */
using System;
using System.Collections.Generic;
using Valmebex.Phocus.PhocusCore.Fields;

namespace Valmebex.Phocus.PhocusCore.Commands.Configuration
{
    public class CFGMDMRetry : PhocusCommand
    {
        private const String COMMAND = "CFGMDMRETRY";

        public Fields.FieldInt32 retries { get { return (Fields.FieldInt32)(Fields[0]); } }
        public Fields.FieldInt32 delay_mins { get { return (Fields.FieldInt32)(Fields[1]); } }

        public CFGMDMRetry(String strSendPrefix = PhocusCommand.SEND_PREFIX)
            : base(COMMAND, strSendPrefix, PhocusCommand.RECEIVE_PREFIX)
        {
            Fields.Add(new PhocusCore.Fields.FieldInt32());
            Fields.Add(new PhocusCore.Fields.FieldInt32());
        }

        protected override bool OnParse(System.Collections.Generic.Dictionary<string, string> commandResult)
        {
            return true;
        }
    }
}
