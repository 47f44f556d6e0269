/*
 * Models the CFGSCH command as six integer time fields, an hour and a minute for each of three
 * epochs, plus a RecordAll flag in slot 6.
 */
using System.Collections.Generic;
using Valmebex.Phocus.PhocusCore.Fields;

namespace Valmebex.Phocus.PhocusCore.Commands.Configuration
{
	/// <summary>
	/// This command sets the scheduled epoch times.
	/// <para>Command Send: CFGSCH [E1 hours] [E1 minutes] [E2 hours] [E2 minutes] [E3 hours] [E3 minutes] [RECORD_ALL]</para>
	/// </summary>
	public class ConfigSchedule : PhocusCommand
	{
		private const string COMMAND = "CFGSCH";
		public FieldInt32 Epoch1Hours { get { return (FieldInt32)Fields[0]; } }
		public FieldInt32 Epoch1Minutes { get { return (FieldInt32)Fields[1]; } }
		public FieldInt32 Epoch2Hours { get { return (FieldInt32)Fields[2]; } }
		public FieldInt32 Epoch2Minutes { get { return (FieldInt32)Fields[3]; } }
		public FieldInt32 Epoch3Hours { get { return (FieldInt32)Fields[4]; } }
		public FieldInt32 Epoch3Minutes { get { return (FieldInt32)Fields[5]; } }
		public FieldFlag RecordAll { get { return (FieldFlag)Fields[6]; } }

        public ConfigSchedule(string strSendPrefix = "")
            : base(ConfigSchedule.COMMAND, strSendPrefix)
        {
            // Each time field is built with the argument -1, not the parameterless FieldInt32 used
            // elsewhere. Slots pair as hours then minutes, so Fields[2] and Fields[3] are epoch 2,
            // and reordering the adds would swap epochs.
            Fields.Add(new FieldInt32(-1));
            Fields.Add(new FieldInt32(-1));
            Fields.Add(new FieldInt32(-1));
            Fields.Add(new FieldInt32(-1));
            Fields.Add(new FieldInt32(-1));
            Fields.Add(new FieldInt32(-1));
            Fields.Add(new FieldFlag());
        }

		/// <summary>
		/// OnParse itself does not touch the fields and always reports success.
		/// </summary>
		protected override bool OnParse(Dictionary<string, string> commandResult)
		{
			return true;
		}
	}
}
