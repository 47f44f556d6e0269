/*
 * Models the CFGEPOCH command with the same nine-integer layout as CFGEPOCHHYQ: thresholds TH4 to
 * TH2, counts CNT4 to CNT2, then outlier threshold, maximum epochs per day and epoch length.
 * Unlike that command, the constructor seeds the six threshold and count fields with starting
 * values. OnParse returns true without reading the result.
 */
using System.Collections.Generic;
using Valmebex.Phocus.PhocusCore.Fields;

namespace Valmebex.Phocus.PhocusCore.Commands.Configuration
{
	/// <summary>
	/// <para>CFGEPOCH TH4 [value] TH3 [value] TH2 [value] CNT4 [value] CNT3 [value] CNT2 [value]</para>
	/// </summary>
	public class ConfigEpoch : PhocusCommand
	{
		private const string COMMAND = "CFGEPOCH";
		private const string TH4_PARAMETER = "TH4";
		private const string TH3_PARAMETER = "TH3";
		private const string TH2_PARAMETER = "TH2";
		private const string CNT4_PARAMETER = "CNT4";
		private const string CNT3_PARAMETER = "CNT3";
		private const string CNT2_PARAMETER = "CNT2";
		private const string OUTLIER_THRESHOLD_PARAMETER = "Outlier thresh";
		private const string EPOCH_LENGTH_PARAMETER = "Length";
		private const string MAX_EPOCH_PER_DAY_PARAMETER = "Max per day";

		/// <summary>
		/// Slots 0 to 5 follow the order of the send line.
		/// </summary>
		public FieldInt32 TH4 { get { return (FieldInt32)Fields[0]; } }
		public FieldInt32 TH3 { get { return (FieldInt32)Fields[1]; } }
		public FieldInt32 TH2 { get { return (FieldInt32)Fields[2]; } }
		public FieldInt32 CNT4 { get { return (FieldInt32)Fields[3]; } }
		public FieldInt32 CNT3 { get { return (FieldInt32)Fields[4]; } }
		public FieldInt32 CNT2 { get { return (FieldInt32)Fields[5]; } }

		public FieldInt32 OutlierThreshold { get { return (FieldInt32)Fields[6]; } }
		public FieldInt32 MaxEpochPerDay { get { return (FieldInt32)Fields[7]; } }
		public FieldInt32 EpochLength { get { return (FieldInt32)Fields[8]; } }

        public ConfigEpoch(string strSendPrefix = "")
            : base(ConfigEpoch.COMMAND, strSendPrefix)
        {
            Fields.Add(new FieldInt32());
            Fields.Add(new FieldInt32());
            Fields.Add(new FieldInt32());
            Fields.Add(new FieldInt32());
            Fields.Add(new FieldInt32());
            Fields.Add(new FieldInt32());
            Fields.Add(new FieldInt32());
            Fields.Add(new FieldInt32());
            Fields.Add(new FieldInt32());

            // These defaults can only be set after all nine adds, because CNT4 and the other
            // properties read Fields by index and would find no entry before then. The outlier
            // threshold, maximum per day and length keep whatever value FieldInt32 starts with.
            CNT4.Value = 75;
            CNT3.Value = 60;
            CNT2.Value = 40;
            TH4.Value = 19;
            TH3.Value = 18;
            TH2.Value = 17;

        }

		protected override bool OnParse(Dictionary<string, string> commandResult)
		{
			return true;
		}
	}
}
