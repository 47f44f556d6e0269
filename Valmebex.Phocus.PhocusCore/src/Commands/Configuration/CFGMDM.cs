/*
 * Describes the CFGMDM configuration command with five fields: host_no and alarm_no as strings,
 * two integer timeouts, then comm_no as a string. The base class joins them with commas after
 * "CFGMDM=", and the OnParse override returns true without reading any reply.
 */
using System;
using System.Collections.Generic;
using Valmebex.Phocus.PhocusCore.Fields;

namespace Valmebex.Phocus.PhocusCore.Commands.Configuration
{
    public class CFGMDM : PhocusCommand
    {
        private const String COMMAND = "CFGMDM";

        public Fields.FieldString host_no { get { return (Fields.FieldString)(Fields[0]); } }
        public Fields.FieldString alarm_no { get { return (Fields.FieldString)(Fields[1]); } }
        public Fields.FieldInt32 home_reg_timeout { get { return (Fields.FieldInt32)(Fields[2]); } }
        public Fields.FieldInt32 roaming_reg_timeout { get { return (Fields.FieldInt32)(Fields[3]); } }
        public Fields.FieldString comm_no { get { return (Fields.FieldString)(Fields[4]); } }

        public CFGMDM(String strSendPrefix = PhocusCommand.SEND_PREFIX)
            : base(COMMAND, strSendPrefix, PhocusCommand.RECEIVE_PREFIX)
        {
            // Indexes here must stay in step with the accessor casts above: 0, 1 and 4 are
            // FieldString, 2 and 3 are FieldInt32.
            Fields.Add(new PhocusCore.Fields.FieldString());
            Fields.Add(new PhocusCore.Fields.FieldString());
            Fields.Add(new PhocusCore.Fields.FieldInt32());
            Fields.Add(new PhocusCore.Fields.FieldInt32());
            Fields.Add(new PhocusCore.Fields.FieldString());
        }

        protected override bool OnParse(System.Collections.Generic.Dictionary<string, string> commandResult)
        {
            return true;
        }
    }
}
