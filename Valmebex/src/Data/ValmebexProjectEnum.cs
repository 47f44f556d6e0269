/*
 * Identifies which product a data location belongs to; None means none.
 */
namespace Valmebex.Data
{
    public enum ValmebexProjectEnum
    {
        None = 0,
        XiLogPlus = 1,
        XStream = 2,
        Phocus3 = 3
    }
}
