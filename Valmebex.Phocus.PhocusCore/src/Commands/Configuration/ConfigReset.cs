using System.Collections.Generic;

namespace Valmebex.Phocus.PhocusCore.Commands.Configuration
{
	/// <summary>
	/// Resets the phocus to a packaged set of default parameters.
	/// <para>Command Sent: CFGRESET</para>
	/// </summary>
	public class ConfigReset : PhocusCommand
	{
		private const string COMMAND = "CFGRESET";

		public ConfigReset(string strSendPrefix = "")
			: base(ConfigReset.COMMAND, strSendPrefix)
		{
		}

		protected override bool OnParse(Dictionary<string, string> commandResult)
		{
			return true;
		}
	}
}
