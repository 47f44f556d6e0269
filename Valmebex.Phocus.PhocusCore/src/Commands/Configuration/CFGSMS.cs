/*
 * Describes the CFGSMS configuration command: host_number and alarm_number strings, tx_day and
 * tx_period integers, then the time_sync_enabled flag. The base class renders them in this order
 * after "CFGSMS=", and the OnParse override returns true without reading any reply.
 */
using System;
using System.Collections.Generic;
using Valmebex.Phocus.PhocusCore.Fields;

namespace Valmebex.Phocus.PhocusCore.Commands.Configuration
{
    public class CFGSMS : PhocusCommand
    {
        private const String COMMAND = "CFGSMS";

        public Fields.FieldString host_number { get { return (Fields.FieldString)Fields[0]; } }
        public Fields.FieldString alarm_number { get { return (Fields.FieldString)Fields[1]; } }
        public Fields.FieldInt32 tx_day { get { return (Fields.FieldInt32)Fields[2]; } }
        public Fields.FieldInt32 tx_period { get { return (Fields.FieldInt32)Fields[3]; } }
        public Fields.FieldFlag time_sync_enabled { get { return (Fields.FieldFlag)Fields[4]; } }

        public CFGSMS(String strSendPrefix = PhocusCommand.SEND_PREFIX)
            : base(COMMAND, strSendPrefix, PhocusCommand.RECEIVE_PREFIX)
        {
            // Add order is the text order and the index each accessor casts: string, string,
            // integer, integer, flag.
            Fields.Add(new PhocusCore.Fields.FieldString());
            Fields.Add(new PhocusCore.Fields.FieldString());
            Fields.Add(new PhocusCore.Fields.FieldInt32());
            Fields.Add(new PhocusCore.Fields.FieldInt32());
            Fields.Add(new PhocusCore.Fields.FieldFlag());
        }

        protected override bool OnParse(System.Collections.Generic.Dictionary<string, string> commandResult)
        {
            return true;
        }
    }
}
