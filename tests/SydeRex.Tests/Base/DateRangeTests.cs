/*
 * Pins down DateRange's interval rules on times built by D from a day and hour in one fixed month:
 * intersection by Smallest, in-place union by Join, Overlaps, inclusive Includes for times, ranges
 * and times of day, and equality by bounds with null handled by the operators.
 */
using System;
using Valmebex.Data;
using Xunit;

namespace SydeRex.Tests.Base
{
    public class DateRangeTests
    {
        static DateTime D(int day, int hour = 0) => new DateTime(2020, 1, day, hour, 0, 0);

        [Fact]
        public void OverlappingRangesIntersectAndJoin()
        {
            var a = new DateRange(D(1), D(5));
            Assert.Equal(new DateRange(D(4), D(5)), a.Smallest(new DateRange(D(4), D(9))));
            // Ranges that share only an end point still overlap: Smallest returns the zero-length
            // range at day 5.
            Assert.Equal(new DateRange(D(5), D(5)), a.Smallest(new DateRange(D(5), D(9))));
            Assert.True(new DateRange(D(4), D(9)).Overlaps(a));

            Assert.True(a.Join(new DateRange(D(4), D(9))));
            Assert.Equal(new DateRange(D(1), D(9)), a);
            // Joining a range already inside returns true and leaves a unchanged at day 1 to day
            // 9.
            Assert.True(a.Join(new DateRange(D(2), D(3))));
            Assert.Equal(new DateRange(D(1), D(9)), a);
        }

        [Fact]
        public void DisjointRangesNeitherIntersectNorJoin()
        {
            var a = new DateRange(D(1), D(5));
            Assert.False(a.Overlaps(new DateRange(D(6), D(9))));
            // Day 5 to day 6 is a gap, so Smallest gives null and Join returns false without
            // touching a.
            Assert.Null(a.Smallest(new DateRange(D(6), D(9))));
            Assert.False(a.Join(new DateRange(D(6), D(9))));
            Assert.Equal(new DateRange(D(1), D(5)), a);
        }

        [Fact]
        public void IncludesIsInclusiveAndTimeOnlyForATimeOfDay()
        {
            var a = new DateRange(D(1, 8), D(3, 17));
            Assert.True(a.Includes(D(1, 8)) && a.Includes(D(3, 17)));
            Assert.False(a.Includes(D(3, 18)));
            Assert.True(a.Includes(new DateRange(D(2), D(3))));
            Assert.False(a.Includes(new DateRange(D(2), D(4))));
            // A TimeSpan is tested as a time of day: 12:00 lies within 08:00 to 17:00, and 18:00
            // does not.
            Assert.True(a.Includes(TimeSpan.FromHours(12)));
            Assert.False(a.Includes(TimeSpan.FromHours(18)));
            // A default DateRange includes both DateTime extremes.
            Assert.True(new DateRange().Includes(DateTime.MinValue) && new DateRange().Includes(DateTime.MaxValue));
        }

        [Fact]
        public void EqualityComparesBoundsAndHandlesNull()
        {
            DateRange none = null;
            Assert.True(none == null);
            Assert.False(new DateRange() == null);
            Assert.False(null == new DateRange());
            Assert.True(new DateRange(D(1), D(2)) == new DateRange(D(1), D(2)));
            Assert.True(new DateRange(D(1), D(2)) != new DateRange(D(1), D(3)));
            Assert.False(new DateRange(D(1), D(2)).Equals(new DateRange(D(2), D(2))));
        }
    }
}
