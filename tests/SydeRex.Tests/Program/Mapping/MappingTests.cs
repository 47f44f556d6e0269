/*
 * Round-trips values through XmlHelper and GeoLocation: each test writes a value under a fresh
 * root element and reads it back. Several tests run inside Culture.Run with de-DE, where ',' is
 * the decimal mark and '.' separates date parts, so the written form must not depend on the
 * culture. It also checks that GeoLocation parses comma-decimal strings in that culture and wraps
 * longitude by 360 degrees.
 */
using System;
using System.Linq;
using System.Windows;
using System.Xml;
using SydeRex.Tests.Support;
using Valmebex.SydeRex.Presentation.Mapping;
using Xunit;

namespace SydeRex.Tests.Program.Mapping
{
    // Values saved by XmlHelper and GeoLocation read back as they were, also under a culture with ',' as decimal mark.
    public class MappingTests
    {
        static XmlElement Root(XmlDocument doc)
        {
            // With a null parent, the element becomes doc.DocumentElement, which the reads below
            // use.
            return new XmlHelper(doc).AddElement(null, "root");
        }

        [Fact]
        public void StringsWithMarkupCharactersRoundTrip()
        {
            var doc = new XmlDocument();
            var xml = new XmlHelper(doc);
            // Angle brackets and an ampersand must come back as typed, not as escaped text.
            xml.SaveItem(Root(doc), "site", "Mill <B> & Sons");
            Assert.Equal("Mill <B> & Sons", xml.GetItemString(doc.DocumentElement, "site"));
        }

        [Fact]
        public void DatesRoundTripUnderADotDateSeparator()
        {
            Culture.Run("de-DE", () =>
            {
                var doc = new XmlDocument();
                var xml = new XmlHelper(doc);
                // Seconds are included, so the round trip must keep the full time as well as the
                // date.
                var date = new DateTime(2024, 3, 5, 14, 30, 15);
                xml.SaveItem(Root(doc), "when", date);
                Assert.Equal(date, xml.GetItemDateTime(doc.DocumentElement, "when"));
            });
        }

        [Fact]
        public void FractionalPointsRoundTrip()
        {
            Culture.Run("de-DE", () =>
            {
                var doc = new XmlDocument();
                var xml = new XmlHelper(doc);
                // The fractional parts make the culture's decimal mark matter to the round trip.
                xml.SaveItem(Root(doc), "p", new Point(1.5, -2.25));
                Assert.Equal(new Point(1.5, -2.25), xml.GetItemPoint(doc.DocumentElement, "p"));
            });
        }

        [Fact]
        public void FractionalPointListsRoundTrip()
        {
            Culture.Run("de-DE", () =>
            {
                var doc = new XmlDocument();
                var xml = new XmlHelper(doc);
                var points = new[] { new Point(1, 2), new Point(3.5, 4.75) };
                xml.SaveItem(Root(doc), "ps", points);
                Assert.Equal(points, xml.GetItemPoints(doc.DocumentElement, "ps").ToArray());
            });
        }

        [Fact]
        public void FractionalSizesRoundTrip()
        {
            Culture.Run("de-DE", () =>
            {
                var doc = new XmlDocument();
                var xml = new XmlHelper(doc);
                xml.SaveItem(Root(doc), "s", new Size(10.5, 20.25));
                // Size.Empty is the fallback passed to the read, and the stored size must be
                // returned instead.
                Assert.Equal(new Size(10.5, 20.25), xml.GetItemSize(doc.DocumentElement, "s", Size.Empty));
            });
        }

        [Fact]
        public void CommaDecimalCoordinatesParseInTheirCulture()
        {
            Culture.Run("de-DE", () =>
            {
                // The strings use ',' as the decimal mark, as de-DE writes numbers.
                var location = new GeoLocation("51,5", "-0,125", false);
                Assert.Equal(51.5, location.Latitude);
                Assert.Equal(-0.125, location.Longitude);
            });
        }

        [Fact]
        public void LongitudeWrapsByAWholeTurn()
        {
            // 200 wraps by a full turn to -160 (200 - 360), and -400 wraps to -40 (-400 + 360).
            var location = new GeoLocation(0, 0) { Longitude = 200 };
            Assert.Equal(-160, location.Longitude);
            location.Longitude = -400;
            Assert.Equal(-40, location.Longitude);
        }

        [Fact]
        public void LoadedLocationIsSet()
        {
            var doc = new XmlDocument();
            var root = Root(doc);
            // Save writes under the given root, and Load on a new instance reads it back and makes
            // the location valid.
            new GeoLocation(51.5, -0.125).Save(doc, root);
            var location = new GeoLocation();
            location.Load(doc, root);
            Assert.True(location.IsValid);
            Assert.Equal(51.5, location.Latitude);
            Assert.Equal(-0.125, location.Longitude);
        }
    }
}
