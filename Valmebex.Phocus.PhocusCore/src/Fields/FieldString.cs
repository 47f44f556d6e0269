/*
 * A text field that escapes its value on output through EscapeSequence and writes a null or empty
 * value as "$0".
 */
using System;

namespace Valmebex.Phocus.PhocusCore.Fields
{
	public class FieldString : Field<string>
	{
		public FieldString (string value)
		{
			Value = value;
			AcceptChanges ();
		}

		public FieldString (string value, FieldValidationCallback validationCallback) : base (validationCallback)
		{
			Value = value;
			AcceptChanges ();
		}

		public FieldString () : this (null)
		{
		}

		protected override bool OnHasChanges ()
		{
			return Value != OriginalValue;
		}

		protected override string OnToString ()
		{
			string strField = "";

			if (string.IsNullOrEmpty (Value)) {
				strField = "$0";
			}
			else {
				strField = EscapeSequence.AddEscapedCharacters (Value);
			}

			return strField;
		}

		protected override bool OnParse (string strField)
		{
			// new char[1] holds a single NUL character, so NULs are trimmed from both ends after
			// unescaping. Parsing always reports success.
			Value = EscapeSequence.RemoveEscapedCharacters (strField).Trim (new char[1]);
			return true;
		}
	}
}
