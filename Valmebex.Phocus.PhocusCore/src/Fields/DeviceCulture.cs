using System.Globalization;

namespace Valmebex.Phocus.PhocusCore.Fields
{
	// The culture of the device's text: '/' and ':' separators, '.' decimals.
	public static class DeviceCulture
	{
		public static readonly CultureInfo Instance = CultureInfo.InvariantCulture;
	}
}
