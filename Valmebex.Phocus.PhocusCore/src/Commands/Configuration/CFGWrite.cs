/*
 * Describes the CFGWRITE command with no fields and default prefixes; it keeps the base positional
 * OnParse.
 */
using System;

namespace Valmebex.Phocus.PhocusCore.Commands.Configuration
{
    public class CFGWrite : PhocusCommand
    {
        private const String COMMAND = "CFGWRITE";

        public CFGWrite()
            : base(COMMAND)
        {

        }
    }
}
