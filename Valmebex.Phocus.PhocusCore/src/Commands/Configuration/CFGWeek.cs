/*
 * Describes the CFGWEEK command with one integer field, Day, under the default empty prefixes;
 * with no OnParse override, replies go through the base positional parse into Day.
 */
using System;
using Valmebex.Phocus.PhocusCore.Fields;

namespace Valmebex.Phocus.PhocusCore.Commands.Configuration
{
    public class CFGWeek : PhocusCommand
    {
        private const String COMMAND = "CFGWEEK";

        public Fields.FieldInt32 Day { get { return (Fields.FieldInt32)Fields[0]; } }

        public CFGWeek(String strSendPrefix = PhocusCommand.SEND_PREFIX)
            : base(COMMAND, strSendPrefix, PhocusCommand.RECEIVE_PREFIX)
        {
            Fields.Add(new PhocusCore.Fields.FieldInt32());
        }
    }
}
