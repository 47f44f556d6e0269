/*
 * Describes the CFGSYNC configuration command: a domain string followed by integers for offset,
 * day, month, year and dst_adjust. It defaults to the "/" comms prefix, so its full text begins
 * "/CFGSYNC="; the OnParse override returns true without reading replies.
 */
using System;
using System.Collections.Generic;
using Valmebex.Phocus.PhocusCore.Fields;

namespace Valmebex.Phocus.PhocusCore.Commands.Configuration
{
    public class CFGSync : PhocusCommand
    {
        private const String COMMAND = "CFGSYNC";

        public Fields.FieldString domain { get { return (Fields.FieldString)(Fields[0]); } }
        public Fields.FieldInt32 offset { get { return (Fields.FieldInt32)(Fields[1]); } }
        public Fields.FieldInt32 day { get { return (Fields.FieldInt32)(Fields[2]); } }
        public Fields.FieldInt32 month { get { return (Fields.FieldInt32)(Fields[3]); } }
        public Fields.FieldInt32 year { get { return (Fields.FieldInt32)(Fields[4]); } }
        public Fields.FieldInt32 dst_adjust { get { return (Fields.FieldInt32)(Fields[5]); } }

        public CFGSync(String strSendPrefix = PhocusCommand.COMMS_PREFIX)
            : base(COMMAND, strSendPrefix, PhocusCommand.RECEIVE_PREFIX)
        {

            // Index 0 is the only string; indexes 1 to 5 are FieldInt32, matching the accessor
            // casts, and reordering moves the values in the sent text as well.
            Fields.Add(new PhocusCore.Fields.FieldString());
            Fields.Add(new PhocusCore.Fields.FieldInt32());
            Fields.Add(new PhocusCore.Fields.FieldInt32());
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
