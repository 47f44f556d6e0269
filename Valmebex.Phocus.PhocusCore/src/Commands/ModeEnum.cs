/*
 * Link modes. Wired is another name for Local, and Error is the default that FieldEnum starts
 * from.
 */
using System.ComponentModel;

namespace Valmebex.Phocus.PhocusCore.Commands
{
    [DefaultValue(ModeEnum.Error)]
    public enum ModeEnum
    {
        Infrared = 0,
        Radio,
        Local,
        Error,
        Wired = Local
    }
}
