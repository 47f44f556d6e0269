/*
 * An integer field written as uppercase hex without a prefix, so 255 becomes "FF". It parses hex
 * text with or without a lowercase "0x" prefix, and HexNumber parsing reads "FFFFFFFF" as -1.
 */
using System;
using System.Globalization;

namespace Valmebex.Phocus.PhocusCore.Fields
{
	public class FieldHex : Field<int>
	{
		public FieldHex (int value)
		{
			Value = value;
			AcceptChanges ();
		}

		public FieldHex ()
		{
		}

		protected override bool OnHasChanges ()
		{
			return Value != OriginalValue;
		}

		protected override string OnToString ()
		{
			return string.Format("{0:X}", Value);
		}

		protected override bool OnParse (string strField)
		{
			bool bParseSuccess = false;

			int i = int.MinValue;

			// The prefix is dropped by splitting on 'x', so "0x1F" gives "1F", which parses to 31.
			// A bare "0x" leaves empty text and fails.
			if (strField.StartsWith ("0x")) {
				if (int.TryParse (strField.Split ('x') [1], NumberStyles.HexNumber, DeviceCulture.Instance.NumberFormat, out i)) {
					Value = i;
					bParseSuccess = true;
				}
			}
			else if (int.TryParse (strField, NumberStyles.HexNumber, DeviceCulture.Instance.NumberFormat, out i)) {
				Value = i;
				bParseSuccess = true;
			}

			return bParseSuccess;
		}
	}
}
