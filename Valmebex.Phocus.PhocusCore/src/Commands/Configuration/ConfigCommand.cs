/*
 * Models the CFG command as a fixed list of twenty-five ReadOnly fields in response order. There
 * are no typed accessors, so callers reach each value through the base Fields list by index. There
 * is no OnParse override, so parsing behaviour comes from PhocusCommand.
 */
using System;
using Valmebex.Phocus.PhocusCore.Fields;
using System.ComponentModel;

namespace Valmebex.Phocus.PhocusCore.Commands.Configuration
{
	/// <summary>
	/// The CFG commands returns the current configuration of Phocus.
	/// </summary>
	public class ConfigCommand : PhocusCommand
	{
		private const string COMMAND = "CFG";
		public ConfigCommand(string sendPrefix)
			: base(ConfigCommand.COMMAND, sendPrefix)
		{
			// Slot layout: 0 is hex, 1 is ConfigFlagEnum, 2 to 5 are short times, 6 is an integer,
			// 7 and 8 are short times, 9 to 19 are integers and 20 is hex; inserting a field
			// shifts every later index.
			Fields.Add(new FieldHex() { Priority = FieldPriority.ReadOnly });
			Fields.Add(new FieldEnum<ConfigFlagEnum>() { Priority = FieldPriority.ReadOnly });
			Fields.Add(new FieldDateTime(FieldDateTime.DisplayType.ShortTime) { Priority = FieldPriority.ReadOnly });
			Fields.Add(new FieldDateTime(FieldDateTime.DisplayType.ShortTime) { Priority = FieldPriority.ReadOnly });
			Fields.Add(new FieldDateTime(FieldDateTime.DisplayType.ShortTime) { Priority = FieldPriority.ReadOnly });
			Fields.Add(new FieldDateTime(FieldDateTime.DisplayType.ShortTime) { Priority = FieldPriority.ReadOnly });
			Fields.Add(new FieldInt32() { Priority = FieldPriority.ReadOnly });
			Fields.Add(new FieldDateTime(FieldDateTime.DisplayType.ShortTime) { Priority = FieldPriority.ReadOnly });
			Fields.Add(new FieldDateTime(FieldDateTime.DisplayType.ShortTime) { Priority = FieldPriority.ReadOnly });
			Fields.Add(new FieldInt32() { Priority = FieldPriority.ReadOnly });
			Fields.Add(new FieldInt32() { Priority = FieldPriority.ReadOnly });
			Fields.Add(new FieldInt32() { Priority = FieldPriority.ReadOnly });
			Fields.Add(new FieldInt32() { Priority = FieldPriority.ReadOnly });
			Fields.Add(new FieldInt32() { Priority = FieldPriority.ReadOnly });
			Fields.Add(new FieldInt32() { Priority = FieldPriority.ReadOnly });
			Fields.Add(new FieldInt32() { Priority = FieldPriority.ReadOnly });
			Fields.Add(new FieldInt32() { Priority = FieldPriority.ReadOnly });
			Fields.Add(new FieldInt32() { Priority = FieldPriority.ReadOnly });
			Fields.Add(new FieldInt32() { Priority = FieldPriority.ReadOnly });
			Fields.Add(new FieldInt32() { Priority = FieldPriority.ReadOnly });
			Fields.Add(new FieldHex() { Priority = FieldPriority.ReadOnly });

            // Slots 21 to 24 follow as a string, two integers and a string, which brings the total
            // to twenty-five.
            Fields.Add(new FieldString() { Priority = FieldPriority.ReadOnly });
            Fields.Add(new FieldInt32() { Priority = FieldPriority.ReadOnly });
            Fields.Add(new FieldInt32() { Priority = FieldPriority.ReadOnly });
            Fields.Add(new FieldString() { Priority = FieldPriority.ReadOnly });
		}

		/// <summary>
		/// Flag values combine bitwise, so 3 means RTC_TEMP with DRIVEBY and 6 means DRIVEBY with
		/// REPORT; NONE is 0 and is the declared default.
		/// </summary>
		[Flags]
		[DefaultValue(ConfigFlagEnum.NONE)]
		public enum ConfigFlagEnum
		{
			NONE = 0,
			RTC_TEMP = 1,
			DRIVEBY = 2,
			REPORT = 4,
		}
	}
}
