/*
 * Describes the CFGMISC configuration command: a hex guid, an integer radio_channel, a string
 * name, two recording flags and an integer rol_threshold. The base class serializes these six
 * values comma-separated after "CFGMISC=", and the OnParse override returns true without reading
 * any reply into them.
 */
using System;
using System.Collections.Generic;
using Valmebex.Phocus.PhocusCore.Fields;

namespace Valmebex.Phocus.PhocusCore.Commands.Configuration
{
    public class CFGMisc : PhocusCommand
    {
        private const String COMMAND = "CFGMISC";

        public Fields.FieldHex guid { get { return (FieldHex)(Fields[0]); } }
        public Fields.FieldInt32 radio_channel { get { return (FieldInt32)(Fields[1]); } }
        public Fields.FieldString name { get { return (FieldString)(Fields[2]); } }
        public Fields.FieldFlag enable_recording_after_ep1 { get { return (FieldFlag)(Fields[3]); } }
        public Fields.FieldFlag enable_recording_on_leak { get { return (FieldFlag)(Fields[4]); } }
        public Fields.FieldInt32 rol_threshold { get { return (FieldInt32)(Fields[5]); } }

        public CFGMisc(String strSendPrefix = PhocusCommand.SEND_PREFIX)
            : base(COMMAND, strSendPrefix, PhocusCommand.RECEIVE_PREFIX)
        {
            // Keep each Add type in step with its accessor cast: FieldHex, FieldInt32,
            // FieldString, FieldFlag, FieldFlag, FieldInt32; a mismatch throws
            // InvalidCastException when that accessor is read.
            Fields.Add(new PhocusCore.Fields.FieldHex());
            Fields.Add(new PhocusCore.Fields.FieldInt32());
            Fields.Add(new PhocusCore.Fields.FieldString());
            Fields.Add(new PhocusCore.Fields.FieldFlag());
            Fields.Add(new PhocusCore.Fields.FieldFlag());
            Fields.Add(new PhocusCore.Fields.FieldInt32());
        }

        protected override bool OnParse(System.Collections.Generic.Dictionary<string, string> commandResult)
        {
            return true;
        }
    }
}
