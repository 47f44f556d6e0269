/*
 * Escapes and unescapes field text. RemoveEscapedCharacters undoes AddEscapedCharacters for any
 * text, because a literal '0' is never escaped.
 */
using System.Text;

namespace Valmebex.Phocus.PhocusCore.Fields
{
	// '$' escapes the next character in a field: "$," and "$$" stand for ',' and '$', "$0" for NUL.
	public static class EscapeSequence
	{
		public static string AddEscapedCharacters (string text)
		{
			var sb = new StringBuilder ();
			foreach (char c in text) {
				if (c == '\0')
					sb.Append ("$0");
				else if (c == '$' || c == ',')
					sb.Append ('$').Append (c);
				else
					sb.Append (c);
			}
			return sb.ToString ();
		}

		public static string RemoveEscapedCharacters (string text)
		{
			var sb = new StringBuilder ();
			for (int i = 0; i < text.Length; i++) {
				// A '$' as the last character has nothing to escape and is kept. Any other escaped
				// character stands for itself, so "a$,b" gives "a,b".
				if (text [i] == '$' && i + 1 < text.Length) {
					i++;
					sb.Append (text [i] == '0' ? '\0' : text [i]);
				} else
					sb.Append (text [i]);
			}
			return sb.ToString ();
		}
	}
}
