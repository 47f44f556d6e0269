/*
 * Models the MDMCOMMISSION command as four integer fields, with hour, minute, retries and
 * delay_mins read from slots 0 to 3 in the order the constructor adds them.
 */
using System.Collections.Generic;
using Valmebex.Phocus.PhocusCore.Fields;

namespace Valmebex.Phocus.PhocusCore.Commands.Configuration
{
	/// <summary>
	/// <para>Command Sent: MDMCOMMISSION [hour] [minute] [retries] [delay_mins]</para>
	/// </summary>
	public class MDMCommission : PhocusCommand
	{
		private const string COMMAND = "MDMCOMMISSION";

		public FieldInt32 hour { get { return (FieldInt32)Fields[0]; } }
		public FieldInt32 minute { get { return (FieldInt32)Fields[1]; } }
		public FieldInt32 retries { get { return (FieldInt32)Fields[2]; } }
		public FieldInt32 delay_mins { get { return (FieldInt32)Fields[3]; } }

		public MDMCommission(string strSendPrefix = "")
			: base(MDMCommission.COMMAND, strSendPrefix)
		{
		Fields.Add(new FieldInt32());
		Fields.Add(new FieldInt32());
		Fields.Add(new FieldInt32());
		Fields.Add(new FieldInt32());
		}

		/// <summary>
		/// Always reports success and reads nothing from the result dictionary.
		/// </summary>
		protected override bool OnParse(Dictionary<string, string> commandResult)
		{
			return true;
		}
	}
}
