/*
 * Describes the CFGHTTP configuration command, whose fields mix integers with two strings, domain
 * and path. The two constructors build different layouts: the one without a bool adds ten fields
 * and the one taking a bool adds only the first eight. The rendered text and the number of reply
 * values the base parse could use depend on which constructor built the instance. Replies are
 * accepted by the OnParse override without being read.
 */
using System;
using System.Collections.Generic;
using Valmebex.Phocus.PhocusCore.Fields;

namespace Valmebex.Phocus.PhocusCore.Commands.Configuration
{
    public class CFGHTTP : PhocusCommand
    {
        private const String COMMAND = "CFGHTTP";

        public Fields.FieldInt32 response { get { return (Fields.FieldInt32)(Fields[0]); } }
        public Fields.FieldInt32 transaction { get { return (Fields.FieldInt32)(Fields[1]); } }
        public Fields.FieldInt32 ip_timeout { get { return (Fields.FieldInt32)(Fields[2]); } }
        public Fields.FieldString domain { get { return (Fields.FieldString)(Fields[3]); } }
        public Fields.FieldString path { get { return (Fields.FieldString)(Fields[4]); } }
        public Fields.FieldInt32 port { get { return (Fields.FieldInt32)(Fields[5]); } }
        public Fields.FieldInt32 noise_rate { get { return (Fields.FieldInt32)(Fields[6]); } }
        public Fields.FieldInt32 noise_depth { get { return (Fields.FieldInt32)(Fields[7]); } }
        public Fields.FieldInt32 radio_rate { get { return (Fields.FieldInt32)(Fields[8]); } }
        public Fields.FieldInt32 radio_depth { get { return (Fields.FieldInt32)(Fields[9]); } }

        public CFGHTTP(String strSendPrefix = PhocusCommand.SEND_PREFIX)
            : base(COMMAND, strSendPrefix, PhocusCommand.RECEIVE_PREFIX)
        {
            // Ten-field layout: indexes 0 to 2 are integers, 3 and 4 strings, 5 to 9 integers,
            // matching the accessor casts from response through radio_depth.
            Fields.Add(new PhocusCore.Fields.FieldInt32());     // #1
            Fields.Add(new PhocusCore.Fields.FieldInt32());     // #2
            Fields.Add(new PhocusCore.Fields.FieldInt32());     // #3
            Fields.Add(new PhocusCore.Fields.FieldString());    // #4
            Fields.Add(new PhocusCore.Fields.FieldString());    // #5
            Fields.Add(new PhocusCore.Fields.FieldInt32());     // #6
            Fields.Add(new PhocusCore.Fields.FieldInt32());     // #7
            Fields.Add(new PhocusCore.Fields.FieldInt32());     // #8
            Fields.Add(new PhocusCore.Fields.FieldInt32());     // #9
            Fields.Add(new PhocusCore.Fields.FieldInt32());     // #10
        }

        /// <summary>
        /// Builds the same first eight fields as the other constructor and stops after noise_depth,
        /// so ToString emits eight comma-separated values instead of ten.
        /// </summary>
        public CFGHTTP( bool isPhocus, String strSendPrefix = PhocusCommand.SEND_PREFIX)
            : base(COMMAND, strSendPrefix, PhocusCommand.RECEIVE_PREFIX)
        {
            Fields.Add(new PhocusCore.Fields.FieldInt32());     // #1
            Fields.Add(new PhocusCore.Fields.FieldInt32());     // #2
            Fields.Add(new PhocusCore.Fields.FieldInt32());     // #3
            Fields.Add(new PhocusCore.Fields.FieldString());    // #4
            Fields.Add(new PhocusCore.Fields.FieldString());    // #5
            Fields.Add(new PhocusCore.Fields.FieldInt32());     // #6
            Fields.Add(new PhocusCore.Fields.FieldInt32());     // #7
            Fields.Add(new PhocusCore.Fields.FieldInt32());     // #8
        }

        /// <summary>
        /// Returns true without reading commandResult, so a reply leaves field values unchanged
        /// under either layout.
        /// </summary>
        protected override bool OnParse(System.Collections.Generic.Dictionary<string, string> commandResult)
        {
            return true;
        }
    }
}
