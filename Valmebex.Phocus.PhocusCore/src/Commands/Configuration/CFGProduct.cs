/*
 * Describes the CFGPRODUCT command with a single string field, Product, so its full text is
 * "CFGPRODUCT=" followed by that value. The OnParse override returns true without reading replies.
 */
using System;
using System.Collections.Generic;
using Valmebex.Phocus.PhocusCore.Fields;

namespace Valmebex.Phocus.PhocusCore.Commands.Configuration
{
    public class CFGProduct : PhocusCommand
    {
        private const String COMMAND = "CFGPRODUCT";

        public Fields.FieldString Product { get { return (Fields.FieldString)(Fields[0]); } }

        public CFGProduct(String strSendPrefix = PhocusCommand.SEND_PREFIX)
            : base(COMMAND, strSendPrefix, PhocusCommand.RECEIVE_PREFIX)
        {
            Fields.Add(new PhocusCore.Fields.FieldString());
        }

        protected override bool OnParse(System.Collections.Generic.Dictionary<string, string> commandResult)
        {
            return true;
        }
    }
}
