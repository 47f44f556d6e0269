/*
 * Describes the CFGREPORT configuration command: an enable flag, then hour, minute and period_min
 * integers. It defaults to the "/" comms prefix, so its full text starts "/CFGREPORT="; replies
 * are accepted without being read.
 */
using System;
using System.Collections.Generic;
using Valmebex.Phocus.PhocusCore.Fields;

namespace Valmebex.Phocus.PhocusCore.Commands.Configuration
{
    public class CFGReport : PhocusCommand
    {
        private const String COMMAND = "CFGREPORT";

        public Fields.FieldFlag enable { get { return (Fields.FieldFlag)(Fields[0]); } }
        public Fields.FieldInt32 hour { get { return (Fields.FieldInt32)(Fields[1]); } }
        public Fields.FieldInt32 minute { get { return (Fields.FieldInt32)(Fields[2]); } }
        public Fields.FieldInt32 period_min { get { return (Fields.FieldInt32)(Fields[3]); } }

        /// <summary>
        /// Passing a send prefix replaces the "/" default; the base StartsWith still matches
        /// replies that carry only the command name, because the receive prefix is empty.
        /// </summary>
        public CFGReport(String strSendPrefix = PhocusCommand.COMMS_PREFIX)
            : base(COMMAND, strSendPrefix, PhocusCommand.RECEIVE_PREFIX)
        {
            Fields.Add(new PhocusCore.Fields.FieldFlag());
            Fields.Add(new PhocusCore.Fields.FieldInt32());
            Fields.Add(new PhocusCore.Fields.FieldInt32());
            Fields.Add(new PhocusCore.Fields.FieldInt32());
        }

        protected override bool OnParse(System.Collections.Generic.Dictionary<string, string> commandResult)
        {
            return true;
        }
    }
}
