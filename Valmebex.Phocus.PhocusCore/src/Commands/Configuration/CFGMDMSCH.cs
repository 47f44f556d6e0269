/*
 * Describes the CFGMDMSCH configuration command: a string report_type, integers for period, day,
 * month and year, then two flags for http and sms. Fields are rendered comma-separated in the
 * order added, and the OnParse override returns true without reading the reply, so received values
 * never reach these fields.
 */
using System;
using System.Collections.Generic;
using Valmebex.Phocus.PhocusCore.Fields;

namespace Valmebex.Phocus.PhocusCore.Commands.Configuration
{
    public class CFGMDMSCH : PhocusCommand
    {
        private const String COMMAND = "CFGMDMSCH";

        public Fields.FieldString report_type { get { return (Fields.FieldString)(Fields[0]); } }
        public Fields.FieldInt32 period { get { return (Fields.FieldInt32)(Fields[1]); } }
        public Fields.FieldInt32 day { get { return (Fields.FieldInt32)(Fields[2]); } }
        public Fields.FieldInt32 month { get { return (Fields.FieldInt32)(Fields[3]); } }
        public Fields.FieldInt32 year { get { return (Fields.FieldInt32)(Fields[4]); } }
        public Fields.FieldFlag http { get { return (Fields.FieldFlag)(Fields[5]); } }
        public Fields.FieldFlag sms { get { return (Fields.FieldFlag)(Fields[6]); } }

        public CFGMDMSCH(String strSendPrefix = PhocusCommand.SEND_PREFIX)
            : base(COMMAND, strSendPrefix, PhocusCommand.RECEIVE_PREFIX)
        {
            // Order sets position in the text: one FieldString, four FieldInt32, two FieldFlag;
            // the accessors cast by index, so a changed type or order here makes the matching
            // accessor throw InvalidCastException.
            Fields.Add(new PhocusCore.Fields.FieldString());
            Fields.Add(new PhocusCore.Fields.FieldInt32());
            Fields.Add(new PhocusCore.Fields.FieldInt32());
            Fields.Add(new PhocusCore.Fields.FieldInt32());
            Fields.Add(new PhocusCore.Fields.FieldInt32());
            Fields.Add(new PhocusCore.Fields.FieldFlag());
            Fields.Add(new PhocusCore.Fields.FieldFlag());
        }

        protected override bool OnParse(System.Collections.Generic.Dictionary<string, string> commandResult)
        {
            return true;
        }
    }
}
