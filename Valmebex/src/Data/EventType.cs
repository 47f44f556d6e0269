/*
 * Event categories, with All and Unknown alongside the specific kinds.
 */
namespace Valmebex.Data
{
    #region EventType
    public enum EventType
    {
        Generic = 0,
        RainGauge = 1,
        Pump = 2,
        Overflow = 3,
        All = 4,
        Unknown = 5
    }
    #endregion
}
