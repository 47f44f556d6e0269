/*
 * Lists the fixed and rolling time spans a date range can use.
 */
namespace Valmebex.Data
{
    public enum DynamicRangeEnum
    {
        Fixed = 0,
        LastHour = 1,
        Last24Hours = 2,
        Last3Days = 3,
        LastWeek = 4,
        Last2Weeks = 5,
        LastMonth = 6
    }
}
