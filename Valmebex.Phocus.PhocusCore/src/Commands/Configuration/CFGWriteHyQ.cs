/*
 * Declares CFGWriteHyQ, a plain class with no base type or state.
 */
namespace Valmebex.Phocus.PhocusCore.Commands.Configuration
{
    public class CFGWriteHyQ
    {
        public CFGWriteHyQ()
        {

        }
    }
}
