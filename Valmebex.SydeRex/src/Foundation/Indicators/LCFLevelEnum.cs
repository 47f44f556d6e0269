/*
 * Numbers indicator levels 1 to 4, each named after a colour.
 */
namespace Valmebex.SydeRex.Foundation.Indicators
{
    public enum LCFLevelEnum
    {
        SteelBlue = 1,
        ForestGreen = 2,
        Orange = 3,
        Red = 4
    }
}
