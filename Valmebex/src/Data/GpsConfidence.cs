/*
 * Three GPS confidence levels, from no signal up to confident.
 */
namespace Valmebex.Data
{
    public enum GpsConfidence
    {
        NO_SIGNAL = 0,
        APPROXIMATE = 127,
        CONFIDENT = 255
    }
}
