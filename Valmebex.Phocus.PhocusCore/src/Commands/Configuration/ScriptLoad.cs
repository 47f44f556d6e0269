using System.Collections.Generic;
using Valmebex.Phocus.PhocusCore.Fields;

namespace Valmebex.Phocus.PhocusCore.Commands.Configuration
{
	/// <summary>
	/// This command loads a script with the given number; the script text is sent as the command buffer.
	/// <para>Command Sent: SCRIPTLOAD [script number]</para>
	/// </summary>
	public class ScriptLoad : BufferCommand
	{
		private const string COMMAND = "SCRIPTLOAD";

		public FieldInt32 ScriptNumber { get { return (FieldInt32)Fields[0]; } }

		public ScriptLoad(string strSendPrefix = "/")
			: base(ScriptLoad.COMMAND, strSendPrefix)
		{
			Fields.Add(new FieldInt32());
		}

		public ScriptLoad(int Number, string ScriptText, string strSendPrefix = "/")
			: base(ScriptLoad.COMMAND, strSendPrefix)
		{
			Fields.Add(new FieldInt32());

			ScriptNumber.Value = Number;

			this.SetBuffer(ScriptText);
		}

		protected override bool OnParse(Dictionary<string, string> commandResult)
		{
			return true;
		}
	}
}
