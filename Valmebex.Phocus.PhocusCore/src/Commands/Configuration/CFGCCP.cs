/*
 * Describes the CFGCCP configuration command as two integer fields sent in the order added, under
 * the default empty send prefix. Its OnParse override returns true without reading the reply, so
 * parsing a response leaves both field values as they were.
 */
using System;
using System.Collections.Generic;

namespace Valmebex.Phocus.PhocusCore.Commands.Configuration
{
    class CFGCCP : PhocusCommand
    {
        private const String COMMAND = "CFGCCP";

        public PhocusCore.Fields.FieldInt32 coulombs_per_second { get { return (PhocusCore.Fields.FieldInt32)(Fields[0]); } }
        public PhocusCore.Fields.FieldInt32 session_fixed { get { return (PhocusCore.Fields.FieldInt32)(Fields[1]); } }

        public CFGCCP(String strSendPrefix = PhocusCommand.SEND_PREFIX)
            : base(COMMAND, strSendPrefix, PhocusCommand.RECEIVE_PREFIX)
        {
            Fields.Add(new PhocusCore.Fields.FieldInt32());
            Fields.Add(new PhocusCore.Fields.FieldInt32());
        }

        protected override bool OnParse(Dictionary<string, string> commandResult)
        {
            return true;
        }
    }
}
