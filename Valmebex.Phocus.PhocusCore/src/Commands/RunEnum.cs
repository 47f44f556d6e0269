/*
 * Two run states; DefaultValue marks Factory_Sleep, value zero, as the default.
 */
using System.ComponentModel;

namespace Valmebex.Phocus.PhocusCore.Commands
{
    [DefaultValue(RunEnum.Factory_Sleep)]
    
    public enum RunEnum
    {
        Factory_Sleep = 0,
        RUN
    }
}
