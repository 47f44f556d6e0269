/*
 * Sends either the SCRIPTLOAD name or, through the second constructor, caller-supplied text as the
 * command itself, with no fields added.
 */
using System.Collections.Generic;

namespace Valmebex.Phocus.PhocusCore.Commands.Configuration
{
    public class Script : PhocusCommand
	{
		public static string COMMAND = "SCRIPTLOAD";

		public Script(string strSendPrefix = "")
			: base(Script.COMMAND, strSendPrefix)
		{
		}

		public Script(string Text, string strSendPrefix = "")
			: base(Text, strSendPrefix)
		{
		}

		protected override bool OnParse(Dictionary<string, string> commandResult)
		{
			return true;
		}
	}
}
