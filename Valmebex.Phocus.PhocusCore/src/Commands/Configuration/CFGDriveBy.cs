/*
 * Describes the CFGDRIVEBY configuration command: a flag followed by five integers for a start
 * time, an end time and tx_interval_secs. The base class renders the six fields comma-separated
 * after "CFGDRIVEBY=", and the OnParse override returns true without reading any reply.
 */
using System;
using System.Collections.Generic;
using Valmebex.Phocus.PhocusCore.Fields;

namespace Valmebex.Phocus.PhocusCore.Commands.Configuration
{
    public class CFGDriveBy : PhocusCommand
    {
        private const String COMMAND = "CFGDRIVEBY";

        public PhocusCore.Fields.FieldFlag enable { get { return (PhocusCore.Fields.FieldFlag)(Fields[0]); } }
        public PhocusCore.Fields.FieldInt32 start_hour { get { return (PhocusCore.Fields.FieldInt32)(Fields[1]); } }
        public PhocusCore.Fields.FieldInt32 start_minute { get { return (PhocusCore.Fields.FieldInt32)(Fields[2]); } }
        public PhocusCore.Fields.FieldInt32 end_hour { get { return (PhocusCore.Fields.FieldInt32)(Fields[3]); } }
        public PhocusCore.Fields.FieldInt32 end_minute { get { return (PhocusCore.Fields.FieldInt32)(Fields[4]); } }
        public PhocusCore.Fields.FieldInt32 tx_interval_secs { get { return (PhocusCore.Fields.FieldInt32)(Fields[5]); } }

        public CFGDriveBy(String strSendPrefix = PhocusCommand.SEND_PREFIX)
            : base(COMMAND, strSendPrefix, PhocusCommand.RECEIVE_PREFIX)
        {
            // Index 0 is a FieldFlag and indexes 1 to 5 are FieldInt32; the accessors cast
            // Fields[n] to exactly these types, so reordering or retyping an Add makes the
            // matching accessor throw InvalidCastException.
            Fields.Add(new PhocusCore.Fields.FieldFlag());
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
