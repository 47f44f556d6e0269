/*
 * Models the CFGCORHYQ command as three integer fields that the base PhocusCommand keeps in its
 * Fields list, each exposed through a typed accessor that reads a fixed index.
 */
using System.Collections.Generic;
using Valmebex.Phocus.PhocusCore.Fields;


namespace Valmebex.Phocus.PhocusCore.Commands.Configuration
{
    /// <summary>
    /// Return: CFGCORHYQ [noise_secs] [radio_secs] [fm_freq]
    /// </summary>
    public class CFGCorHyQ : PhocusCommand
    {
        private const string COMMAND = "CFGCORHYQ";
        public FieldInt32 noise_secs { get { return (FieldInt32)Fields[0]; } }
        public FieldInt32 radio_secs { get { return (FieldInt32)Fields[1]; } }
        public FieldInt32 fm_freq { get { return (FieldInt32)Fields[2]; } }

        public CFGCorHyQ(string strSendPrefix = "")
            : base(CFGCorHyQ.COMMAND, strSendPrefix)
        {
            // The add order fixes the indexes the accessors read: noise_secs is 0, radio_secs 1
            // and fm_freq 2.
            Fields.Add(new FieldInt32());
            Fields.Add(new FieldInt32());
            Fields.Add(new FieldInt32());
        }

        protected override bool OnParse(Dictionary<string, string> commandResult)
        {
            return true;
        }
    }
}
