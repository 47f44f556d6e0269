/*
 * Holds a latitude and longitude with an IsValid flag that the constructors and Load set, and a Wrap
 * setting that decides whether the property setters fold out-of-range values back or throw. Values
 * set through the properties get those range rules; the constructors and Load write the fields
 * directly, without them. Save writes both coordinates as invariant-culture text in child elements
 * through XmlHelper, and Load reads the same element names back.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Valmebex.SydeRex.Presentation.Mapping
{
    public class GeoLocation
    {
        private double _latitude;
        private double _longitude;

        /// <summary>
        /// An empty location stays invalid, and ToString shows "Not Set".
        /// </summary>
        public GeoLocation()
        {
            IsValid = false;
            Wrap = true;
        }

        public GeoLocation(double latitude, double longitude)
        {
            _latitude = latitude;
            _longitude = longitude;

            IsValid = true;
            Wrap = true;
        }

        public GeoLocation(string latitude, string longitude, bool zeroIsInvalid)
        {
            IsValid = false;
            Wrap = true;

            if (!(String.IsNullOrEmpty(latitude) || String.IsNullOrEmpty(longitude)))
            {
                // Both values are first tried with the invariant culture, without thousands
                // separators; if either fails, both are parsed again with the current culture.
                if ((Double.TryParse(latitude, NumberStyles.Float, CultureInfo.InvariantCulture, out _latitude) &&
                     Double.TryParse(longitude, NumberStyles.Float, CultureInfo.InvariantCulture, out _longitude)) ||
                    (Double.TryParse(latitude, out _latitude) && Double.TryParse(longitude, out _longitude)))
                {
                    if (zeroIsInvalid)
                    {
                        // Either coordinate being exactly zero marks the location invalid, so "0"
                        // with "12.5" gives IsValid false.
                        IsValid = (_latitude != 0.0) && (_longitude != 0.0);
                    }
                    else
                    {
                        IsValid = true;
                    }
                }
            }
        }

        /// <summary>
        /// Copies fields and flags directly, so the setters' range rules are not applied.
        /// </summary>
        public GeoLocation(GeoLocation geoLocation)
        {
            _latitude = geoLocation.Latitude;
            _longitude = geoLocation.Longitude;

            IsValid = geoLocation.IsValid;
            Wrap = geoLocation.Wrap;
        }

        public bool IsValid
        {
            get;
            private set;
        }

        public bool Wrap
        {
            get;
            set;
        }

        public double Latitude
        {
            get { return _latitude; }
            set
            {
                if (value > 90.0)
                {
                    if (!Wrap)
                    {
                        throw new ArgumentOutOfRangeException("value", "Latitude cannot be greater than 90 degrees");
                    }
                    // Folds back over the pole: 100 becomes 180 - 100 = 80, and in the branch
                    // below, -100 becomes -180 + 100 = -80.
                    value = 180.0 - value;
                }
                if (value < -90.0)
                {
                    if (!Wrap)
                    {
                        throw new ArgumentOutOfRangeException("value", "Latitude cannot be less than -90 degrees");
                    }
                    value = -180.0 - value;
                }
                _latitude = value;
            }
        }

        /// <summary>
        /// F6 uses the current culture, so the decimal mark may be a comma; the GoogleMap
        /// properties use the invariant culture, which always gives '.'.
        /// </summary>
        public string DisplayLatitude
        {
            get { return Latitude.ToString("F6"); }
        }

        public string GoogleMapLatitude
        {
            get { return Latitude.ToString(CultureInfo.InvariantCulture); }
        }

        public double Longitude
        {
            get { return _longitude; }
            set
            {
                if (value > 180.0)
                {
                    if (!Wrap)
                    {
                        throw new ArgumentOutOfRangeException("value", "Longitude cannot be greater than 180 degrees");
                    }
                    // Subtracts whole turns of 360, so 200 becomes -160.
                    value -= Math.Floor((value + 180.0) / 360.0) * 360.0;
                }
                if (value < -180.0)
                {
                    if (!Wrap)
                    {
                        throw new ArgumentOutOfRangeException("value", "Longitude cannot be less than -180 degrees");
                    }
                    value -= Math.Floor((value + 180.0) / 360.0) * 360.0;
                }
                _longitude = value;
            }
        }

        public string DisplayLongitude
        {
            get { return Longitude.ToString("F6"); }
        }

        public string GoogleMapLongitude
        {
            get { return Longitude.ToString(CultureInfo.InvariantCulture); }
        }

        public override string ToString()
        {
            if ( !IsValid )
                return "Not Set";
            
            return DisplayLatitude + "," + DisplayLongitude;
        }

        /// <summary>
        /// Adds Latitude and Longitude child elements under nodeRoot. The helper creates the nodes
        /// in doc, so doc must be the document that owns nodeRoot.
        /// </summary>
        public void Save(XmlDocument doc, XmlElement nodeRoot)
        {
            var options = new XmlHelper(doc);
            //<Latitude>24.12345</Latitude>
            //<Longitude>123.12345</Longitude>
            options.SaveItem(nodeRoot, "Latitude", GoogleMapLatitude);
            options.SaveItem(nodeRoot, "Longitude", GoogleMapLongitude);
        }

        public void Load(XmlDocument doc, XmlElement xmlElement)
        {
            var options = new XmlHelper(doc);
            var nodeLatitude = options.GetElement(xmlElement, "Latitude");
            if (nodeLatitude != null)
            {
                // The fields are written directly, so no range check or wrap runs. A missing
                // element leaves its field unchanged, while text that neither culture can parse
                // leaves 0, because TryParse sets its out value to zero on failure.
                if (!Double.TryParse(nodeLatitude.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out _latitude))
                {
                    Double.TryParse(nodeLatitude.InnerText, out _latitude);
                }
            }
            var nodeLongitude = options.GetElement(xmlElement, "Longitude");
            if (nodeLongitude != null)
            {
                if (!Double.TryParse(nodeLongitude.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out _longitude))
                {
                    Double.TryParse(nodeLongitude.InnerText, out _longitude);
                }
            }
            // A location with both coordinates loaded is set.
            if (nodeLatitude != null && nodeLongitude != null)
            {
                IsValid = true;
            }
        }
    }

}
