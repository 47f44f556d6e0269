/*
 * Status codes for an epoch, numbered from ERROR at zero through RUNNING at five.
 */
using System;

namespace Valmebex.Phocus.PhocusCore.Data
{
    [FlagsAttribute()]
    public enum EpochStatusEnum
    {
        ERROR =				0,
        OK =				1,
        CANCELLED =			2,
        LOW_BAT =			3,
        LOW_TEMP =			4,
        RUNNING =			5
    }
}
