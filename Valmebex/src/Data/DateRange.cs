/*
 * A start and end instant, both inclusive, defaulting to MinValue and MaxValue so that a new range
 * covers all time. It offers null-aware equality, containment and overlap tests, merging with an
 * overlapping range, and intersection.
 */
using System;

namespace Valmebex.Data
{
	public class DateRange
	{
		public DateRange()
		{
		}

		public DateRange(DateTime start, DateTime end)
		{
			m_Start = start;
			m_End = end;
		}

		DateTime m_Start = DateTime.MinValue;
		DateTime m_End = DateTime.MaxValue;

		public DateTime Start
		{
			get { return m_Start; }
			set { m_Start = value; }
		}

		public DateTime End
		{
			get { return m_End; }
			set { m_End = value; }
		}

		public override bool Equals(object obj)
		{
			return this == (obj as DateRange);
		}

		public override int GetHashCode()
		{
			return m_Start.GetHashCode() * m_End.GetHashCode();
		}

		public static bool operator !=(DateRange x, DateRange y)
		{
			return !(x == y);
		}

		public static bool operator ==(DateRange x, DateRange y)
		{
			Boolean bNeedsFurtherTesting = true;
			// NullEquality settles the null cases: two nulls are equal, one null is not, and only
			// when neither is null are the bounds compared.
			Boolean bOperatorResult = NullEquality(x, y, ref bNeedsFurtherTesting);

			if (bNeedsFurtherTesting)
			{
				bOperatorResult =
					x.m_Start == y.m_Start
					&& x.m_End == y.m_End;
			}

			return bOperatorResult;
		}

		public Boolean Includes(DateTime dateTime)
		{
			return dateTime >= m_Start && dateTime <= m_End;
		}

		public Boolean Includes(DateRange currentDateRange)
		{
			return Includes(currentDateRange.m_Start) && Includes(currentDateRange.m_End);
		}

		/// <summary>
		/// Compares only the time of day, so a range from 08:00 on one day to 17:00 on another
		/// includes 12:00 but not 18:00.
		/// </summary>
		public Boolean Includes(TimeSpan a_Time)
		{
			return a_Time >= m_Start.TimeOfDay && a_Time <= m_End.TimeOfDay;
		}

		/// <summary>
		/// Checks whether the ranges are overlapping
		/// </summary>
		public Boolean Overlaps(DateRange range)
		{
			// Touching ranges count as overlapping, because both comparisons are inclusive.
			return (m_End >= range.m_Start && m_Start <= range.m_End) ||
				(range.m_End >= m_Start && range.m_Start <= m_End);
		}

		public bool isEqualTo(DateRange dateRange)
		{
			return this == dateRange;
		}

		/// <summary>
		/// Joins the ranges into the first one if they are overlapping
		/// </summary>
		public Boolean Join(DateRange range)
		{
			// Grows this range in place to the union, so joining 1–5 with 4–9 leaves 1–9. Ranges
			// that do not overlap leave it unchanged and return false.
			if (Overlaps(range))
			{
				if (range.m_Start < m_Start)
					m_Start = range.m_Start;
				if (range.m_End > m_End)
					m_End = range.m_End;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the intersection of two ranges.
		/// Will return null if the ranges don't overlap
		/// </summary>
		public DateRange Smallest(DateRange dateRange)
		{
			if (!(this.Overlaps(dateRange)))
			{
				return null;
			}
			// The later start and the earlier end form the intersection: 1–5 and 4–9 give 4–5, and
			// ranges that only touch give a zero-length range.
			return new DateRange(
			this.m_Start > dateRange.m_Start ? this.m_Start : dateRange.m_Start,
			this.m_End < dateRange.m_End ? this.m_End : dateRange.m_End);
		}

		#region Static Methods
		public static Boolean NullEquality(object x, object y, ref Boolean bNeedsFurtherTesting)
		{
			Boolean bXNull = (x == null);
			Boolean bYNull = (y == null);
			bNeedsFurtherTesting = !bXNull && !bYNull;
			return (bXNull == bYNull);
		}
		#endregion

		public override string ToString()
		{
			return GetType().Name + "{" + RangeString + "}";
		}
		public string RangeString
		{
			get
			{
				// A start equal to MinValue prints as empty, leaving just " - " and the end.
				return
					(m_Start != DateTime.MinValue ? m_Start.ToString() : "")
					+ " - "
					+ (m_End != DateTime.MinValue ? m_End.ToString() : "");
			}
		}
		public string StartString
		{
			get
			{
				return
					(m_Start != DateTime.MinValue ? m_Start.ToString() : "");
			}
		}

	}
}
