/*
 * Models the COMMSCONFIG command, whose base Fields list holds display, timezone, shutdown and
 * modem settings in the order of the return line. The parameterless constructor always adds all
 * ten fields. The Version constructor adds ten for version 1.5 or later and only the first seven
 * before that, so commissioning, rop and gps_lock have no slot in the shorter layout. The typed
 * accessors cast by fixed index, and OnParse returns true without reading the result.
 */
using System;
using System.Collections.Generic;
using Valmebex.Phocus.PhocusCore.Fields;
using System.ComponentModel;

namespace Valmebex.Phocus.PhocusCore.Commands.Configuration
{
	/// <summary>
	/// Return: COMMSCONFIG [lcd_language] [lcd_time_out] [timezone_hrs] [timezone_mins] [shutdown_mins]
	/// [non_prod] [auto_readback] [commissioning] [ROP] [GPS lock]
	/// </summary>
	public class CommsConfig : PhocusCommand
	{
		private const string COMMAND = "COMMSCONFIG";
		public FieldInt32 lcd_language { get { return (FieldInt32)Fields[0]; } }
		public FieldInt32 lcd_time_out { get { return (FieldInt32)Fields[1]; } }
		public FieldInt32 timezone_hrs { get { return (FieldInt32)Fields[2]; } }
		public FieldInt32 timezone_mins { get { return (FieldInt32)Fields[3]; } }
		public FieldInt32 shutdown_mins { get { return (FieldInt32)Fields[4]; } }
		public FieldInt32 non_prod { get { return (FieldInt32)Fields[5]; } }
		public FieldInt32 auto_readback { get { return (FieldInt32)Fields[6]; } }
		public FieldInt32 commissioning { get { return (FieldInt32)Fields[7]; } }
		public FieldFlag rop { get { return (FieldFlag)Fields[8]; } }
		public FieldFlag gps_lock { get { return (FieldFlag)Fields[9]; } }

        /// <summary>
        /// Instance field initializers run before the base constructor call, so MODEM_VERSION is
        /// set when the Version constructor compares against it. Version compares each component as
        /// a number, so 1.10 counts as newer than 1.5.
        /// </summary>
        private System.Version MODEM_VERSION = new System.Version(1, 5);
        private System.Version GPSLOCK_VERSION = new System.Version(1, 60);

        public CommsConfig(string strSendPrefix = "")
			: base(CommsConfig.COMMAND, strSendPrefix)
		{
			Fields.Add(new FieldInt32());
			// lcd_time_out (slot 1) and shutdown_mins (slot 4) are the only fields here marked
			// ReadOnly.
			Fields.Add(new FieldInt32() { Priority = FieldPriority.ReadOnly });
			Fields.Add(new FieldInt32());
			Fields.Add(new FieldInt32());
			Fields.Add(new FieldInt32() { Priority = FieldPriority.ReadOnly });
			Fields.Add(new FieldInt32());
			Fields.Add(new FieldInt32());
			Fields.Add(new FieldInt32());
			Fields.Add(new FieldFlag());
			Fields.Add(new FieldFlag());
		}

        public CommsConfig(Version version, string strSendPrefix = "")
            : base(CommsConfig.COMMAND, strSendPrefix)
        {
            // Example: version 1.4 takes the else branch and builds seven fields, while 1.5 or
            // 1.12 builds ten, including the two flags.
            if (version >= MODEM_VERSION)
            {
                Fields.Add(new FieldInt32());
                Fields.Add(new FieldInt32() { Priority = FieldPriority.ReadOnly });
                Fields.Add(new FieldInt32());
                Fields.Add(new FieldInt32());
                Fields.Add(new FieldInt32() { Priority = FieldPriority.ReadOnly });
                Fields.Add(new FieldInt32());
                Fields.Add(new FieldInt32());
                Fields.Add(new FieldInt32());
                Fields.Add(new FieldFlag());
                Fields.Add(new FieldFlag());
            }
            else
            {
                Fields.Add(new FieldInt32());
                Fields.Add(new FieldInt32() { Priority = FieldPriority.ReadOnly });
                Fields.Add(new FieldInt32());
                Fields.Add(new FieldInt32());
                Fields.Add(new FieldInt32() { Priority = FieldPriority.ReadOnly });
                Fields.Add(new FieldInt32());
                Fields.Add(new FieldInt32());
            }
        }

		protected override bool OnParse(Dictionary<string, string> commandResult)
		{
			return true;
		}

		/// <summary>
		/// Numbers the display languages from 0 to 6, with English declared as the default value.
		/// </summary>
		[DefaultValue(LANGUAGE.English)]
		public enum LANGUAGE
		{
			English = 0,
			Polish = 1,
			Chinese = 2,
			Spanish = 3,
			French = 4,
			German = 5,
			Italian = 6,
		}
	}
}
