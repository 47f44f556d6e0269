/*
 * Kinds of epoch log entry; Logging and Histogram are aliases sharing the values of NOISE_LOGGING
 * and INTERMEDIATE_BINS.
 */
using System;

namespace Valmebex.Phocus.PhocusCore.Data
{
    [FlagsAttribute()]
    public enum EpochLogType
    {
        UNKNOWN =			0,
        NOISE_LOGGING =		1,
        RECORDING =			2,
        RTC_TCOMP =			3,
        RESET =				4,
        MODEM =				5,
        INTERMEDIATE_BINS =	6,
        SURVEY =			15,
        Logging =			NOISE_LOGGING,
        Histogram =			INTERMEDIATE_BINS
    }
}
