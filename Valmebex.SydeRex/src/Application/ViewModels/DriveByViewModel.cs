/*
 * Edits a drive-by schedule: whether it is enabled, a daily start and end time, a polling interval
 * and the days of the week. Loading a DrivebyConfiguration through the DriveBy setter copies its
 * values into these properties, and their setters clamp them. The day bitmask is expanded into a
 * per-day dictionary that GetDriveByDays packs back into an integer. The start and end setters
 * call each other to keep the window ordered and at most six whole hours long.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valmebex.SydeRex.SydeRexDatabase;
using Valmebex.MVVM;

namespace Valmebex.SydeRex.Application.ViewModels
{
    public class DriveByViewModel : ViewModel
    {

        #region Declarations

        #region DriveByEnabled

        private Boolean m_DriveByEnabled;
        public Boolean DriveByEnabled
        {
            get
            {
                return m_DriveByEnabled;
            }
            set
            {
                m_DriveByEnabled = value;
                OnPropertyChanged(() => DriveByEnabled);
            }
        }

        #endregion

        #region NotModem

        private Boolean m_NotModem;
        public Boolean NotModem
        {
            get
            {
                return m_NotModem;
            }
            set
            {
                m_NotModem = value;
                OnPropertyChanged(() => NotModem);
            }
        }

        #endregion

        #region DriveByStartTime

        private DateTime m_DriveByStartTime;
        public DateTime DriveByStartTime
        {
            get
            {
                return m_DriveByStartTime;
            }
            set
            {
                m_DriveByStartTime = value;
                // TimeOfDay.Hours runs from 0 to 23, so this moves an hour-23 start back to 22 and
                // keeps the minutes, e.g. 23:30 becomes 22:30.
                if (value.TimeOfDay.Hours > 22)
                {
                    m_DriveByStartTime = m_DriveByStartTime.AddHours(-m_DriveByStartTime.Hour).AddHours(22);
                }
                // A start in the midnight hour moves to hour 1, e.g. 00:15 becomes 01:15, so the
                // start always ends up between 01:00 and 22:59.
                if (value.TimeOfDay.Hours < 1)
                {
                    m_DriveByStartTime = m_DriveByStartTime.AddHours(-m_DriveByStartTime.Hour).AddHours(1);
                }
                // When the start is not before the end, the end is set through its setter to one
                // hour after the start, e.g. start 10:00 with end 09:00 gives end 11:00. That
                // setter calls back into this one, but by then the start is before the end, so
                // this branch is skipped and the recursion stops.
                if (m_DriveByStartTime.TimeOfDay >= DriveByEndTime.TimeOfDay)
                {
                    DriveByEndTime = DriveByStartTime.AddHours(1);
                }
                // Compares whole hours on the stored fields and writes the field directly, so no
                // setter runs; e.g. start 08:00 with end 15:30 gives 15 > 14, and the end becomes
                // 14:00.
                if (m_DriveByEndTime.Hour > m_DriveByStartTime.Hour + 6)
                {
                    m_DriveByEndTime = m_DriveByStartTime.AddHours(6);
                }
                // Both notifications are raised because the end may have changed as a side effect
                // of setting the start.
                OnPropertyChanged(() => DriveByEndTime);
                OnPropertyChanged(() => DriveByStartTime);
            }
        }

        #endregion

        #region DriveByEndTime

        private DateTime m_DriveByEndTime;
        public DateTime DriveByEndTime
        {
            get
            {
                return m_DriveByEndTime;
            }
            set
            {
                m_DriveByEndTime = value;
                if (value.TimeOfDay.Hours > 23)
                {
                    m_DriveByEndTime = m_DriveByEndTime.AddHours(-m_DriveByEndTime.Hour).AddHours(23);
                }
                // An end before 02:00 moves to hour 2 with the same minutes, e.g. 01:45 becomes
                // 02:45, one hour after the earliest allowed start hour.
                if (value.TimeOfDay.Hours < 2)
                {
                    m_DriveByEndTime = m_DriveByEndTime.AddHours(-m_DriveByEndTime.Hour).AddHours(2);
                }
                // Goes through the property, so the recursive set runs the clamps again on start
                // plus six hours; e.g. start 09:00 with end 18:00 becomes 15:00.
                if (m_DriveByEndTime.Hour > DriveByStartTime.Hour + 6)
                {
                    DriveByEndTime = DriveByStartTime.AddHours(6);
                }
                // Re-assigning the start to itself runs the start setter's checks against the new
                // end, pushing the end to start plus one hour if it is no longer after the start,
                // and raises both notifications.
                DriveByStartTime = DriveByStartTime;
                OnPropertyChanged(() => DriveByEndTime);
            }
        }

        #endregion

        #region IntervalSeconds

        private Int32 m_intervalSeconds;
        public Int32 IntervalSeconds
        {
            get
            {
                return m_intervalSeconds;
            }
            set
            {
                m_intervalSeconds = value;
                // Clamps to 2–59, e.g. 0 becomes 2 and 120 becomes 59; the constructor's default
                // of 5 passes unchanged.
                if (m_intervalSeconds < 2) m_intervalSeconds = 2;
                if (m_intervalSeconds > 59) m_intervalSeconds = 59;
                OnPropertyChanged(() => IntervalSeconds);
            }
        }

        #endregion

        #region DriveByDays

        private Dictionary<String, Int32> m_DriveByDays;
        public Dictionary<String, Int32> DriveByDays
        {
            get
            {
                return m_DriveByDays;
            }
            set
            {
                m_DriveByDays = value;
                OnPropertyChanged(() => DriveByDays);
            }
        }

        #endregion

        #region DriveBy

        private DrivebyConfiguration m_SelectedDriveBy;
        public DrivebyConfiguration DriveBy
        {
            get
            {
                return m_SelectedDriveBy;
            }
            set
            {
                m_SelectedDriveBy = value;
                // Enabled is true for any configuration except null or one whose id is 1.
                DriveByEnabled = true;
                if (m_SelectedDriveBy == null || m_SelectedDriveBy.id == 1)
                {
                    DriveByEnabled = false;
                }
                // For null, the previous times, interval and days stay as they were, and only
                // DriveBy is notified.
                if (m_SelectedDriveBy == null)
                {
                    OnPropertyChanged(() => DriveBy);
                    return;
                }

                // The start is assigned before the end, so the end's clamping runs against the new
                // start; the start setter may already have moved the end relative to the old end.
                DriveByStartTime = m_SelectedDriveBy.start_time;
                DriveByEndTime = m_SelectedDriveBy.end_time;
                IntervalSeconds = m_SelectedDriveBy.interval;

                // The days value is written in binary and left-padded to seven digits, one 0/1
                // entry per character with the highest bit first. E.g. days = 65 gives "1000001",
                // so index 0 (Saturday) and index 6 (Sunday) are 1.
                var days = Convert.ToString(m_SelectedDriveBy.days, 2).PadLeft(7, '0').Select(c => Byte.Parse(c.ToString())).ToArray();
                // A new dictionary replaces the old one and is keyed by localized day names, so
                // SetDay and GetDriveByDays must use the same resource strings.
                DriveByDays = new Dictionary<string, int>();
                DriveByDays.Add(Properties.Resources.sSunday, days[6]);
                DriveByDays.Add(Properties.Resources.sMonday, days[5]);
                DriveByDays.Add(Properties.Resources.sTuesday, days[4]);
                DriveByDays.Add(Properties.Resources.sWednesday, days[3]);
                DriveByDays.Add(Properties.Resources.sThursday, days[2]);
                DriveByDays.Add(Properties.Resources.sFriday, days[1]);
                DriveByDays.Add(Properties.Resources.sSaturday, days[0]);

                OnPropertyChanged(() => DriveBy);
                OnPropertyChanged(() => DriveByDays);
            }
        }

        #endregion

        #endregion

        #region Constructors

        public DriveByViewModel(Configuration config)
        {
            using (SydeRexEntities ctx = DbAdapter.GetNewAdapter())
            {
                // A configuration referenced by id takes precedence over one attached directly;
                // Find returns null for an unknown id, which leaves the view model disabled with
                // no days.
                if (config.driveby_id.HasValue)
                {
                    DrivebyConfiguration selected_driveby = ctx.DrivebyConfigurations.Find(config.driveby_id);
                    DriveBy = selected_driveby;
                }
                else if (config.DrivebyConfiguration != null)
                {
                    //This configuration has its own driveby settings
                    DriveBy = config.DrivebyConfiguration;
                }
                else
                {
                    // This one doesn't have drive by settings use defaults
                    IntervalSeconds = 5;
                    // This default branch creates no day dictionary, so DriveBy must be assigned
                    // before GetDriveByDays or SetDay is called.
                    DriveByEnabled = false;
                    NotModem = true;
                }
            }
        }

        public DriveByViewModel()
        {

        }

        #endregion

        #region Methods

        /// <summary>
        /// Packs the days back into the form read by the DriveBy setter, with Saturday as the
        /// highest bit and Sunday the lowest. E.g. only Monday and Friday set gives "0100010" = 34.
        /// Any value other than 0 or 1 makes the base-2 parse throw.
        /// </summary>
        public Int32 GetDriveByDays()
        {
            return Convert.ToInt32(
                DriveByDays[Properties.Resources.sSaturday].ToString() +
                DriveByDays[Properties.Resources.sFriday].ToString() +
                DriveByDays[Properties.Resources.sThursday].ToString() +
                DriveByDays[Properties.Resources.sWednesday].ToString() +
                DriveByDays[Properties.Resources.sTuesday].ToString() +
                DriveByDays[Properties.Resources.sMonday].ToString() +
                DriveByDays[Properties.Resources.sSunday].ToString(), 2);
        }

        /// <summary>
        /// Writes through the indexer, so an unknown key adds an entry that GetDriveByDays ignores;
        /// no change notification is raised for the dictionary.
        /// </summary>
        public void SetDay(String key, Int32 value)
        {
            DriveByDays[key] = value;
        }

        #endregion
    }
}
