/*
 * Holds a DateTime field whose text form depends on a DisplayType, with GetDateFormat supplying
 * the one pattern that both OnToString and OnParse use. Output uses the DeviceCulture date format,
 * while parsing uses the invariant culture. Each constructor calls AcceptChanges after setting the
 * value, so the starting value does not count as a change.
 */
using System;

namespace Valmebex.Phocus.PhocusCore.Fields
{
	public class FieldDateTime : Field<DateTime>
	{
		public FieldDateTime (DateTime value, DisplayType display)
		{
			m_DisplayType = display;
			Value = value;
			AcceptChanges ();
		}

		public FieldDateTime (DateTime value, DisplayType display, FieldValidationCallback validationCallback)
			: base (validationCallback)
		{
			m_DisplayType = display;
			Value = value;
			AcceptChanges ();
		}

		public FieldDateTime () : this (DateTime.MinValue, DisplayType.Date)
		{
		}

		public FieldDateTime (DisplayType display) : this (DateTime.MinValue, display)
		{
		}

		public enum DisplayType
		{
			DateSlashed,
			Date,
			ShortTime,
			LongTime,
			DateTimeComma,
			LongDateTime,
		}

		DisplayType m_DisplayType;

		bool m_AlwaysReturnCurrentTime;

		string GetDateFormat ()
		{
			string strFormat = "";

			switch (m_DisplayType) {
			case DisplayType.DateSlashed:
				strFormat = "dd/MM/yy";
				break;
			case DisplayType.Date:
				strFormat = "ddMMyy";
				break;
			case DisplayType.LongTime:
				strFormat = "HH:mm:ss";
				break;
			case DisplayType.ShortTime:
				strFormat = "HH:mm";
				break;
			case DisplayType.DateTimeComma:
				strFormat = "dd,MM,yy,HH,mm,ss";
				break;
			case DisplayType.LongDateTime:
				strFormat = "dd/MM/yy HH:mm:ss";
				break;
			}

			return strFormat;
		}

		protected override bool OnHasChanges ()
		{
			// When m_AlwaysReturnCurrentTime is set, the field reports a change on every call,
			// matching OnToString, which then writes the clock time instead of Value.
			if (m_AlwaysReturnCurrentTime)
				return true;

			return base.OnHasChanges ();
		}

		protected override string OnToString ()
		{
			string strDate = string.Empty;

			if (m_AlwaysReturnCurrentTime)
				strDate = DateTime.Now.ToString (GetDateFormat (), DeviceCulture.Instance.DateTimeFormat);
			else
				strDate = Value.ToString (GetDateFormat (), DeviceCulture.Instance.DateTimeFormat);

			return strDate;
		}

		protected override bool OnParse (string strField)
		{
			DateTime d = DateTime.MinValue;
			bool bParseSuccess = false;

			if (DateTime.TryParseExact (strField, GetDateFormat (), System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat, System.Globalization.DateTimeStyles.None, out d)) {
				bParseSuccess = true;
				// Under the invariant calendar's two-digit-year rule, yy values 50 to 99 parse
				// into the 1900s, and adding 100 moves them to 2050–2099. For example, "010170" in
				// Date format parses as 1 Jan 1970 and is stored as 1 Jan 2070.
				if (d.Year < 2000) {
					d = d.AddYears (100);
				}
				Value = d;
			}
			return bParseSuccess;
		}
	}
}
