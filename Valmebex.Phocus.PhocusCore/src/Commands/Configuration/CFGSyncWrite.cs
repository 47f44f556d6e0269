/*
 * Describes the CFGSYNCWRITE command with no fields and default prefixes; it keeps the base
 * positional OnParse.
 */
using System;

namespace Valmebex.Phocus.PhocusCore.Commands.Configuration
{
    public class CFGSyncWrite : PhocusCommand
    {
        private const String COMMAND = "CFGSYNCWRITE";

        public CFGSyncWrite()
            : base(COMMAND)
        {

        }
    }
}
