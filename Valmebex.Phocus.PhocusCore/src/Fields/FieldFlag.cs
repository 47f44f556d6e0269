/*
 * A tri-state flag written as one digit, 0 for false, 1 for true and 2 for null, and OnParse reads
 * the same three codes back.
 */
using System;
using System.Globalization;

namespace Valmebex.Phocus.PhocusCore.Fields
{
	public class FieldFlag : Field<bool?>
	{
		public FieldFlag (bool value)
		{
			Value = value;
			AcceptChanges ();
		}

		public FieldFlag () : this (false)
		{
		}

		protected override bool OnHasChanges ()
		{
			return Value != OriginalValue;
		}

		protected override string OnToString ()
		{
			if (Value == null) {
				return "2";
			} else {
				return Convert.ToInt32 (Value).ToString ();
			}
		}

		protected override bool OnParse (string strField)
		{
			bool bParseSuccess = false;

			int i = int.MinValue;

			if (int.TryParse (strField, NumberStyles.Integer, DeviceCulture.Instance.NumberFormat, out i)) {
				// Any other integer, such as "5", still returns true but leaves Value unchanged,
				// and non-numeric text returns false.
				switch (i) {
				case 0:
					Value = false;
					break;
				case 1:
					Value = true;
					break;
				case 2:
					Value = null;
					break;
				}

				bParseSuccess = true;
			}

			return bParseSuccess;
		}
	}
}
