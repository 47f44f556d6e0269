/*
 * Three recording status values, numbered implicitly from zero in declaration order.
 */
namespace Valmebex.Phocus.PhocusCore.Data
{
    public enum RecStatus
    {
        Suitable,
        Other,
        LowRSSI
    }
}
