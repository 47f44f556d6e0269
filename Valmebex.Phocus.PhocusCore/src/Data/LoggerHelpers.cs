/*
 * Plain data holders for logger readings: a PhocusLogger owns its epochs keyed by DateTime, its
 * modem entries and a survey, and each LogEpoch carries its own readings plus histograms keyed by
 * DateTime. The types hold no logic. Their constructors create the collection properties, so a new
 * object starts with empty, non-null collections, while Location and Survey start as null.
 * EpochResult has no members.
 */
using System;
using System.Collections.Generic;
using Valmebex.Data;
using System.Xml.Serialization;
using Valmebex.Phocus.PhocusCore.Exceptions;


namespace Valmebex.Phocus.PhocusCore.Data
{
    public class EpochResult
    {
        public EpochResult()
        {
            
        }
    }

    public class LogEpoch
    {
        public int Number { get; set; }
        public int LogId { get; set; }
        public DateTime StartDateTime { get; set; }
        public int LCF { get; set; }
        public int CNV { get; set; }
        public EpochStatusEnum Status { get; set; }
        public float BatteryVoltage { get; set; }
        public float BatteryRemain { get; set; }
        public float Temperature { get; set; }
        public int CoulombCount { get; set; }
        public int OutlierThresh { get; set; }
        public int TH2 { get; set; }
        public int TH3 { get; set; }
        public int TH4 { get; set; }
        public int CNT2 { get; set; }
        public int CNT3 { get; set; }
        public int CNT4 { get; set; }
        public Location Location { get; set; }
        public long ConfigGuid { get; set; }
        public long Duration { get; set; }
        /// <summary>
        /// Keyed by timestamp, so calling Add with a DateTime already present throws, while the
        /// indexer replaces the stored list.
        /// </summary>
        public Dictionary<DateTime, List<int>> Histograms { get; set; }
        public EpochLogType Type { get; set; }

        public LogEpoch()
        {
            Histograms = new Dictionary<DateTime, List<int>>();
        }
    }

    public class PhocusLogger
    {
        public int Serial { get; set; }
        /// <summary>
        /// The same duplicate-key rule as Histograms applies: Add throws on an existing DateTime,
        /// and the indexer overwrites it.
        /// </summary>
        public Dictionary<DateTime, LogEpoch> Epochs { get; set; }
        public Location Location { get; set; }
        public DateTime RecTimestamp { get; set; }
        public RecContent RecType { get; set; }
        public EpochLogType EpochType { get; set; }
        public List<LogModem> LogModems { get; set; }
        public Boolean IsCommissioned { get; set; }
        public float BatteryVoltage { get; set; }
        public float BatteryRemain { get; set; }
        public float Temperature { get; set; }
        public LoggerSurvey Survey { get; set; }

        public PhocusLogger()
        {
            Epochs = new Dictionary<DateTime, LogEpoch>();
            LogModems = new List<LogModem>();
            IsCommissioned = false;
        }
    }

    public class LoggerSurvey
    {
        public DateTime Timestamp { get; set; }
        /// <summary>
        /// Maps string keys to integer readings and starts empty, while Timestamp stays
        /// DateTime.MinValue until it is set.
        /// </summary>
        public Dictionary<string, int> Data { get; set; }

        public LoggerSurvey()
        {
            this.Data = new Dictionary<string, int>();
        }
    }
}
