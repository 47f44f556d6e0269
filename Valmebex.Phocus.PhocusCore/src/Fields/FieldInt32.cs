/*
 * Integer field written and parsed as device-culture text.
 */
using System.Globalization;

namespace Valmebex.Phocus.PhocusCore.Fields
{
	public class FieldInt32 : Field<int>
	{
		public FieldInt32 (int value)
		{
			Value = value;
			// Accepting here makes the given start value count as unchanged.
			AcceptChanges ();
		}

		public FieldInt32 ()
		{
		}

		protected override string OnToString ()
		{
			return Value.ToString (DeviceCulture.Instance.NumberFormat);
		}

		protected override bool OnParse (string strField)
		{
			int i;
			// NumberStyles.Integer allows surrounding white space and a leading sign. Input that
			// fails to parse, or overflows int, leaves Value as it was.
			if (!int.TryParse (strField, NumberStyles.Integer, DeviceCulture.Instance.NumberFormat, out i))
				return false;
			Value = i;
			return true;
		}
	}
}
