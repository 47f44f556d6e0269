/*
 * Exception for a unit conversion that cannot be made; its message and properties name both the
 * source and target units.
 */
using System;

namespace Valmebex.Data
{
	public class UnitConversionException : Exception
	{
		public UnitConversionException(UnitsEnum from, UnitsEnum to)
			: base(String.Format("Cannot convert from {0} to {1}.", from, to))
		{
			From = from;
			To = to;
		}

		public UnitsEnum From { get; private set; }
		public UnitsEnum To { get; private set; }
	}

	
}
