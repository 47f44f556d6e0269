/*
 * Holds a GPS fix together with its confidence level.
 */
namespace Valmebex.Data
{
    public class Location
    {
        public float Latitude { get; set; }
        public float Longitude { get; set; }
        public GpsConfidence Confidence { get; set; }
        /// <summary>
        /// Only NO_SIGNAL counts as not confident; every other confidence value, however low,
        /// returns true.
        /// </summary>
        public bool isConfident
        {
            get
            {
                if (Confidence == GpsConfidence.NO_SIGNAL)
                    return false;
                else
                    return true;
            }
        }
    }
}
