/*
 * Holds the editable modem and broadcast settings for a configuration screen. The constructor
 * picks a source: a configuration with a broadcast_id loads its BroadcastConfiguration through the
 * ModemConfig setter. Otherwise defaults are applied, and some fields may be copied from a
 * BroadcastConfiguration that is present anyway. The ModemConfig setter is the central path,
 * copying stored columns into the bound properties or resetting them. Several setters enforce
 * ranges as values arrive: ModemEveryChecked bounds ReportPeriod, FirstTransmission is pushed to a
 * future day and CommissionDelay is kept at least 1. DomainName, Path and Port always come from
 * application settings, not from the stored record.
 */
using System;

using Valmebex.MVVM;
using Valmebex.SydeRex.SydeRexDatabase;
using Valmebex.SydeRex.Properties;

namespace Valmebex.SydeRex.Application.ViewModels
{
    public class ModemViewModel : ViewModel
    {
        #region
        /// <summary>
        /// Id of the loaded BroadcastConfiguration, or -1 when none is loaded. The null branch of
        /// ModemConfig and the constructor's path without a broadcast_id both reset it to -1, even
        /// when some fields were copied from a record.
        /// </summary>
        public int SelectedModemID = -1;
        private bool m_ModemEnabled;
        public bool ModemEnabled
        {
            get { return m_ModemEnabled; }
            set
            {
                m_ModemEnabled = value;
                OnPropertyChanged(() => ModemEnabled);
            }
        }


        private bool m_IsSMS;
        public bool isSMS
        {
            get { return m_IsSMS; }
            set
            {
                m_IsSMS = value;
                OnPropertyChanged(() => isSMS);
            }
        }

        private string m_HostNumber;
        public string HostNumber
        {
            get { return m_HostNumber; }
            set
            {
                m_HostNumber = value;
                OnPropertyChanged(() => HostNumber);
            }
        }

        private string m_AlarmNumber;
        public string AlarmNumber
        {
            get { return m_AlarmNumber; }
            set
            {
                m_AlarmNumber = value;
                OnPropertyChanged(() => AlarmNumber);
            }
        }

        private int m_ModemRetryCount;
        public int ModemRetryCount
        {
            get { return m_ModemRetryCount; }
            set
            {
                m_ModemRetryCount = value;
                OnPropertyChanged(() => ModemRetryCount);
            }
        }

        private int m_ModemRetryDelay;
        public int ModemRetryDelay
        {
            get { return m_ModemRetryDelay; }
            set
            {
                m_ModemRetryDelay = value;
                OnPropertyChanged(() => ModemRetryDelay);
            }
        }

        private int m_ModemDayOfMonth;
        public int ModemDayOfMonth
        {
            get { return m_ModemDayOfMonth; }
            set
            {
                m_ModemDayOfMonth = value;
                OnPropertyChanged(() => ModemDayOfMonth);
            }
        }

        private int m_ReportPeriod;
        public int ReportPeriod
        {
            get { return m_ReportPeriod; }
            set
            {
                m_ReportPeriod = value;
                OnPropertyChanged(() => ReportPeriod);
            }
        }

        private int m_PeriodMin;
        public int PeriodMin
        {
            get { return m_PeriodMin; }
            set
            {
                m_PeriodMin = value;
                OnPropertyChanged(() => PeriodMin);
            }
        }

        private int m_PeriodMax;
        public int PeriodMax
        {
            get { return m_PeriodMax; }
            set
            {
                m_PeriodMax = value;
                OnPropertyChanged(() => PeriodMax);
            }
        }

        private int m_ReportType;
        public int ReportType
        {
            get { return m_ReportType; }
            set
            {
                m_ReportType = value;
                OnPropertyChanged(() => ReportType);
            }
        }

        private bool m_ModemOnLeakChecked;
        public bool ModemOnLeakChecked
        {
            get { return m_ModemOnLeakChecked; }
            set
            {
                m_ModemOnLeakChecked = value;
                OnPropertyChanged(() => ModemOnLeakChecked);
            }
        }

        private bool m_ModemOnDiagnosticChecked;
        public bool ModemOnDiagnosticChecked
        {
            get { return m_ModemOnDiagnosticChecked; }
            set
            {
                m_ModemOnDiagnosticChecked = value;
                OnPropertyChanged(() => ModemOnDiagnosticChecked);
            }
        }

        private bool m_ModemEveryChecked;
        /// <summary>
        /// Setting this flag also redefines the ReportPeriod range: PeriodMin is always 1, and
        /// PeriodMax becomes 254 when checked or 28 when cleared. Only clearing clamps the existing
        /// value; for example, ReportPeriod 40 becomes 28, while checking leaves ReportPeriod
        /// unchanged. Because of this clamp, ReportPeriod must be assigned before this flag when
        /// loading, as the ModemConfig setter does.
        /// </summary>
        public bool ModemEveryChecked
        {
            get { return m_ModemEveryChecked; }
            set
            {
                m_ModemEveryChecked = value;
                PeriodMin = 1;

                if (value)
                {
                    PeriodMax = 254;
                }
                else
                {
                    PeriodMax = 28;
                    if (ReportPeriod > PeriodMax)
                        ReportPeriod = PeriodMax;
                }

                OnPropertyChanged(() => ModemEveryChecked);
            }
        }

        private DateTime m_FirstTransmission;
        public DateTime FirstTransmission
        {
            get { return m_FirstTransmission; }
            set
            {
                m_FirstTransmission = value;

                // Any date on or before today is replaced by the current moment plus one day, time
                // of day included. For example, assigning today's date yields tomorrow at the
                // current clock time, while a future date is kept as given.
                if (m_FirstTransmission.Date <= DateTime.Now.Date)
                {
                    m_FirstTransmission = DateTime.Now.AddDays(1);
                }

                OnPropertyChanged(() => FirstTransmission);
            }
        }
        private int m_CommissionDelay;
        public int CommissionDelay
        {
            get { return m_CommissionDelay; }
            set
            {
                m_CommissionDelay = value;

                // Values below 1 are raised to 1, so 0 or -3 both store 1; larger values are kept.
                if (m_CommissionDelay < 1)
                {
                    m_CommissionDelay = 1;
                }
                OnPropertyChanged(() => CommissionDelay);
            }
        }

        private string m_CommissionNumber;
        public string CommissionNumber
        {
            get { return m_CommissionNumber; }
            set
            {
                m_CommissionNumber = value;
                OnPropertyChanged(() => CommissionNumber);
            }
        }
        private double m_Frequency;
        public double Frequency
        {
            get { return m_Frequency; }
            set
            {
                m_Frequency = value;
                OnPropertyChanged(() => Frequency);
            }
        }

        private string m_DomainName;
        public string DomainName
        {
            get { return m_DomainName; }
            set
            {
                m_DomainName = value;
                OnPropertyChanged(() => DomainName);
            }
        }

        private string m_Path;
        public string Path
        {
            get { return m_Path; }
            set
            {
                m_Path = value;
                OnPropertyChanged(() => Path);
            }
        }

        private string m_Port;
        public string Port
        {
            get { return m_Port; }
            set
            {
                m_Port = value;
                OnPropertyChanged(() => Port);
            }
        }

        private bool m_HTTPChecked;
        public bool HTTPChecked
        {
            get { return m_HTTPChecked; }
            set
            {
                m_HTTPChecked = value;
                OnPropertyChanged(() => HTTPChecked);
            }
        }

        private TimeSettingsViewModel m_TimeSettingsVM;
        public TimeSettingsViewModel TimeSettingsVM
        {
            get { return m_TimeSettingsVM; }
            set
            {
                m_TimeSettingsVM = value;
                OnPropertyChanged(() => TimeSettingsVM);
            }
        }

        private BroadcastConfiguration m_ModemConfig;
        public BroadcastConfiguration ModemConfig
        {
            get { return m_ModemConfig; }
            set
            {
                m_ModemConfig = value;
                // Each .Value read requires its nullable column to hold a value. A missing one
                // throws InvalidOperationException partway through, leaving the later properties
                // unassigned and ModemConfig unnotified.
                if (m_ModemConfig != null)
                {
                    ModemEnabled = true;

                    HostNumber = m_ModemConfig.host_phone;
                    AlarmNumber = m_ModemConfig.alarm_phone;
                    ModemRetryCount = m_ModemConfig.retry_attempts.Value;
                    ModemRetryDelay = m_ModemConfig.retry_delay.Value;
                    // ReportPeriod and ModemDayOfMonth both take day_of_broadcast. ReportPeriod is
                    // assigned before ModemEveryChecked, so a type 77 record with day_of_broadcast
                    // 30 ends with ReportPeriod 28 while ModemDayOfMonth keeps 30.
                    ReportPeriod = m_ModemConfig.day_of_broadcast.Value; 
                    ModemOnLeakChecked = true;
                    ModemOnDiagnosticChecked = true;
                    ModemDayOfMonth = m_ModemConfig.day_of_broadcast.Value;
                    HTTPChecked = m_ModemConfig.http_checked.Value;

                    // Type 77 clears ModemEveryChecked, limiting ReportPeriod to 1..28. Type 84
                    // and every other value check it, allowing up to 254.
                    switch (m_ModemConfig.type)
                    {
                        case 77:
                            ModemEveryChecked = false;
                            break;

                        case 84:
                        default:
                            ModemEveryChecked = true;
                            break;
                    }
                    // These go through their setters: a stored first_transmission of today or
                    // earlier is shown as tomorrow, and a commission_delay below 1 is shown as 1.
                    FirstTransmission = m_ModemConfig.first_transmission.Value;
                    CommissionDelay = m_ModemConfig.commission_delay.Value;
                    CommissionNumber = m_ModemConfig.commission_number;
                    // The stored frequency is divided by 10, so 1234 is shown as 123.4.
                    Frequency = m_ModemConfig.frequency.Value / 10.0;
                    DomainName = Properties.Settings.Default.ModemDomain;
                    Path = Properties.Settings.Default.ModemPath;
                    Port = Properties.Settings.Default.ModemPort;

                    SelectedModemID = (int)m_ModemConfig.id;
                }
                else
                {
                    // Resets the editable fields to defaults and disables the modem. Frequency and
                    // TimeSettingsVM are not assigned in this branch.
                    ModemEnabled = false;

                    HostNumber = null;
                    AlarmNumber = null;
                    ModemRetryCount = 2;
                    ModemRetryDelay = 60;
                    ModemDayOfMonth = 0;
                    ReportPeriod = 1;
                    ModemOnLeakChecked = ModemOnDiagnosticChecked = true;
                    HTTPChecked = true;
                    ModemEveryChecked = true;
                    FirstTransmission = DateTime.Now.AddDays(1);
                    CommissionDelay = 2;
                    CommissionNumber = "0";
                    DomainName = Properties.Settings.Default.ModemDomain;
                    Path = Properties.Settings.Default.ModemPath;
                    Port = Properties.Settings.Default.ModemPort;
                    SelectedModemID = -1;
                }
                    // Runs after either branch. A phone number holding exactly one space becomes
                    // null, and a commission number holding one space becomes "0".
                    if(HostNumber==" ")
                        HostNumber = null;
                    if(AlarmNumber==" ")
                        AlarmNumber = null;
                    if(CommissionNumber==" ")
                        CommissionNumber = "0";

                // Raised last, after every dependent property has been updated, so a handler for
                // ModemConfig sees the copied values.
                OnPropertyChanged(() => ModemConfig);
            }
        }
        #endregion

        /// <summary>
        /// config must not be null because it is dereferenced immediately. The adapter from
        /// DbAdapter.GetNewAdapter is disposed when the block ends, including when a cast below
        /// throws.
        /// </summary>
        public ModemViewModel(Configuration config)
        {

            TimeSettingsVM = new TimeSettingsViewModel();
            // Passes through the FirstTransmission setter and so becomes tomorrow; both branches
            // below assign it again.
            FirstTransmission = DateTime.Now;

            using(var db = DbAdapter.GetNewAdapter())
            {
                // When broadcast_id is set, the linked record is loaded via ModemConfig, then
                // ModemEnabled is forced true and isSMS false. If BroadcastConfiguration is null
                // here, the setter's null branch runs, and its ModemEnabled = false is overwritten
                // by the true that follows.
                if (config.broadcast_id != null)
                {
                    ModemConfig = config.BroadcastConfiguration;

                    ModemEnabled = true;
                    isSMS = false;
                }
                else
                {
                    // ModemConfig = null applies the setter's defaults. The same defaults are then
                    // repeated explicitly, with ModemEnabled true and Frequency 0.
                    ModemConfig = null;
                    ModemEnabled = true;
                    HostNumber = null;
                    AlarmNumber = null;
                    ModemRetryCount = 2;
                    ModemRetryDelay = 60;
                    ModemDayOfMonth = 0;
                    ReportPeriod = 1;
                    HTTPChecked = true;
                    ModemEveryChecked = true;
                    FirstTransmission = DateTime.Now.AddDays(1);
                    CommissionDelay = 2;
                    CommissionNumber = "0";
                    Frequency = 0;
                    DomainName = Properties.Settings.Default.ModemDomain;
                    Path = Properties.Settings.Default.ModemPath;
                    Port = Properties.Settings.Default.ModemPort;
                    
                    // A record attached without a broadcast_id still contributes some fields.
                    // http_checked decides ModemEnabled and isSMS is its opposite, so http_checked
                    // false gives ModemEnabled false and isSMS true. The explicit casts throw
                    // InvalidOperationException if http_checked, frequency, commission_delay or
                    // first_transmission is null.
                    if (config.BroadcastConfiguration != null)
                    {
                        ModemEnabled = (bool)config.BroadcastConfiguration.http_checked;
                        isSMS = !ModemEnabled;
                        HostNumber = config.BroadcastConfiguration.host_phone; 
                        CommissionNumber = config.BroadcastConfiguration.commission_number;
                        Frequency = (double)config.BroadcastConfiguration.frequency / 10.0;
                        CommissionDelay = (int)config.BroadcastConfiguration.commission_delay;
                        FirstTransmission = (DateTime)config.BroadcastConfiguration.first_transmission;
                    }
                    // Stays -1 on this path even when fields were copied, so no record id is kept.
                    SelectedModemID = -1;
                }
            }
        }

        /// <summary>
        /// Leaves every member at its default except SelectedModemID, which its initializer sets to
        /// -1. TimeSettingsVM stays null and no setter rules run.
        /// </summary>
        public ModemViewModel()
        {
        }
    }
}
