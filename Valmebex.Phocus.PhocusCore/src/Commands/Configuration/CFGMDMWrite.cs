/*
 * Describes the CFGMDMWRITE command with no fields and default prefixes; it keeps the base
 * positional OnParse.
 */
using System;


namespace Valmebex.Phocus.PhocusCore.Commands.Configuration
{
    public class CFGMDMWrite : PhocusCommand
    {
        private const String COMMAND = "CFGMDMWRITE";

        public CFGMDMWrite()
            : base(COMMAND)
        {

        }
    }
}
