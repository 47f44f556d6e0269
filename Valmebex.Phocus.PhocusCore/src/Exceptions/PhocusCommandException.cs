using System;

namespace Valmebex.Phocus.PhocusCore.Exceptions
{
	public class PhocusCommandException : System.Exception
	{
		/// <summary>
		/// Construct and return a PhocusCommandException.
		/// </summary>
		public PhocusCommandException(string message = "", Exception innerException = null)
			: base(message, innerException)
		{
		}
	}
}
