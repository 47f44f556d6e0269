/*
 * Describes the CFGCOR configuration command as three integer fields, noise_secs, radio_secs and
 * fm_freq, sent under the default empty send prefix.
 */
using System;
using System.Collections.Generic;
using Valmebex.Phocus.PhocusCore.Fields;

namespace Valmebex.Phocus.PhocusCore.Commands.Configuration
{
    public class CFGCor : PhocusCommand
    {
        private const String COMMAND = "CFGCOR";

        public PhocusCore.Fields.FieldInt32 noise_secs { get { return (PhocusCore.Fields.FieldInt32)(Fields[0]); } }
        public PhocusCore.Fields.FieldInt32 radio_secs { get { return (PhocusCore.Fields.FieldInt32)(Fields[1]); } }
        public PhocusCore.Fields.FieldInt32 fm_freq { get { return (PhocusCore.Fields.FieldInt32)(Fields[2]); } }

        public CFGCor(String strSendPrefix = PhocusCommand.SEND_PREFIX)
            : base(COMMAND, strSendPrefix, PhocusCommand.RECEIVE_PREFIX)
        {
            // Add order fixes both the position of each value in the comma-separated text and the
            // index each accessor casts.
            Fields.Add(new PhocusCore.Fields.FieldInt32());
            Fields.Add(new PhocusCore.Fields.FieldInt32());
            Fields.Add(new PhocusCore.Fields.FieldInt32());
        }

        /// <summary>
        /// Returns true without touching commandResult, so a reply never changes the field values.
        /// </summary>
        protected override bool OnParse(Dictionary<string, string> commandResult)
        {
            return true;
        }

    }
}
