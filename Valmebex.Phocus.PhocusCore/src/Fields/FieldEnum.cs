/*
 * Its start value comes from the enum's DefaultValue attribute, for example ModeEnum.Error, and is
 * accepted, so the field starts unchanged.
 */
using System;
using System.ComponentModel;

namespace Valmebex.Phocus.PhocusCore.Fields
{
	// Written as the member's number; parsed from a number or a member name.
	public class FieldEnum<T> : Field<T> where T : struct
	{
		public FieldEnum ()
		{
			var attribute = (DefaultValueAttribute)Attribute.GetCustomAttribute (typeof(T), typeof(DefaultValueAttribute));
			if (attribute != null)
				Value = (T)attribute.Value;
			AcceptChanges ();
		}

		protected override string OnToString ()
		{
			return Convert.ToInt32 (Value).ToString (DeviceCulture.Instance.NumberFormat);
		}

		protected override bool OnParse (string strField)
		{
			T value;
			// Enum.TryParse takes names without regard to case, and numbers even outside the
			// defined members. When parsing fails, Value keeps its old value.
			if (!Enum.TryParse (strField.Trim (), true, out value))
				return false;
			Value = value;
			return true;
		}
	}
}
