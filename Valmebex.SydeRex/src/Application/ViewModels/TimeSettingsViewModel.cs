/*
 * Gathers the time-zone and daylight-saving details shown in a time settings view, computing them
 * once in the constructor from the machine's current zone. It offers every system zone for
 * selection, along with the current zone's standard name and the next DST start and end dates. It
 * also provides a signed hour adjustment, a flag for showing a plus sign, and a default
 * time-server name.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Valmebex.SydeRex.SydeRexDatabase;
using Valmebex.MVVM;

#endregion

namespace Valmebex.SydeRex.Application.ViewModels
{
    public class TimeSettingsViewModel : ViewModel
    {
        private string m_NTPServerName;
        private TimeZoneInfo m_SelectedTimeZone;
        private string m_TimeZoneText;
        private int m_DSTAdjust;
        private DateTime m_DSTDate,
                         m_DSTEndDate;

        public string NTPServerName
        {
            get { return m_NTPServerName; }
            set
            {
                m_NTPServerName = value;
                OnPropertyChanged(() => NTPServerName);
            }
        }

        public IReadOnlyCollection<TimeZoneInfo> TimeZoneList
        {
            // Queries the system on every read rather than caching the list.
            get { return TimeZoneInfo.GetSystemTimeZones(); }
        }

        public TimeZoneInfo SelectedTimeZone
        {
            get { return m_SelectedTimeZone; }
            set
            {
                m_SelectedTimeZone = value;
                OnPropertyChanged(() => SelectedTimeZone);
            }
        }

        public string TimeZoneText
        {
            get { return m_TimeZoneText; }
            set
            {
                m_TimeZoneText = value;
                OnPropertyChanged(() => TimeZoneText);
            }
        }

        public int DSTAdjust
        {
            get { return m_DSTAdjust; }
            set
            {
                m_DSTAdjust = value;
                OnPropertyChanged(() => DSTAdjust);
            }
        }

        public DateTime DSTDate
        {
            get { return m_DSTDate; }
            set
            {
                m_DSTDate = value;
                OnPropertyChanged(() => DSTDate);
            }
        }

        public DateTime DSTEndDate
        {
            get { return m_DSTEndDate; }
            set
            {
                m_DSTEndDate = value;
                OnPropertyChanged(() => DSTEndDate);
            }
        }

        public string DSTStart { get { return DSTDate.ToShortDateString(); } }

        public string DSTEnd { get { return DSTEndDate.ToShortDateString(); } }

        public bool DisplayPlus { get; set; }

        public TimeSettingsViewModel()
        {
            TimeZoneText = TimeZone.CurrentTimeZone.StandardName;

            // Transitions for this year and next are both gathered so that a date after now can
            // still be found late in the year, once this year's changes have passed.
            var currentDst = TimeZone.CurrentTimeZone.GetDaylightChanges(DateTime.Now.Year);
            var nextDst = TimeZone.CurrentTimeZone.GetDaylightChanges(DateTime.Now.AddYears(1).Year);


            var dstDates = new List<DateTime>
                           {
                               currentDst.Start,
                               currentDst.End,
                               nextDst.Start,
                               nextDst.End
                           };

            try
            {
                // First throws when no listed date is later than now, as for a zone without
                // daylight saving. The catch then puts DSTDate a year ahead and leaves DSTEndDate
                // at its default.
                DSTDate = dstDates.First(d => d > DateTime.Now);
                DSTEndDate = new[] { currentDst.End, nextDst.End }.First(d => d > DateTime.Now);
                DSTAdjust = TimeZone.CurrentTimeZone.GetUtcOffset(DSTDate.AddDays(1)).Hours;
            }
            catch (Exception)
            {
                DSTDate = DateTime.Now.AddYears(1);
                DSTAdjust = 0;
            }

            var inDst = Convert.ToDouble(TimeZone.CurrentTimeZone.IsDaylightSavingTime(DateTime.Now));
            // Raising -1 to the power 1 or 0 flips the sign: with a one-hour delta, a clock now in
            // DST gives -1 and one outside DST gives +1. This replaces the value set in the try
            // block.
            DSTAdjust = (int)(Math.Pow(-1, inDst) * currentDst.Delta.Hours);

            // Only a positive adjustment sets the flag; zero or a negative value leaves it false.
            if (DSTAdjust > 0)
            {
                DisplayPlus = true;
            }

            using (DbAdapter.GetNewAdapter())
            {
                NTPServerName = "ntp.vendor.example";
            }
        }
    }
}
