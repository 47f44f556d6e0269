/*
 * Backs an editing screen for a logger configuration and turns the screen's values into a new
 * Configuration that a routine programs into the comms device. A configuration goes in through
 * SelectedConfig, from the database's guid-0 row in the constructor or from the device in
 * ReadFromCommsDevice, and its fields are spread into the epoch, threshold, duration and modem
 * properties. Those property setters are chained: changing a threshold or duration re-runs the
 * Epoch1StartDate setter, which clamps the start time and then recomputes epochs 2 and 3 and the
 * generated configuration name. Program calls SaveConfig to rebuild a fresh Configuration from the
 * current values, then programs it on a background task and reports the result through status
 * properties and toasts. Mediator messages about device connection toggle canProgram.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Valmebex.MVVM;
using Valmebex.MVVM.Messaging;
using Valmebex.SydeRex.Foundation;
using Valmebex.SydeRex.SydeRexDatabase;
using Valmebex.Utilities;
using System.Threading.Tasks;
using System.Threading;
using System.Data.Entity;
using Valmebex.Data;

namespace Valmebex.SydeRex.Application.ViewModels
{
    public class ProgramViewModel : WorkspaceViewModel
    {
        private const string TAG = "Program ViewModel";
        private SynchronizationContext m_context;

        private Configuration m_SelectedConfig;
        private string m_ConfigName;
        private CommandViewModel m_ProgramCommand;
        private CommandViewModel m_SaveConfigCommand;
        private CommandViewModel m_LoadCommand;
        private bool m_ShowModem;
        private bool m_ModemMode;
        private bool m_AutoReadback;
        private bool m_CanAuto;
        private bool m_DisplayModem;
        private bool m_CanDeleteConfig;
        /// <summary>
        /// Set from the guid of the last configuration loaded through SelectedConfig (true for guid
        /// -1) and reset to false by the constructor.
        /// </summary>
        private bool CreatingNewConfig;
        private ModemViewModel m_ModemVM;
        private IPhocusRoutine m_Routine;

        /// <summary>
        /// Used as the latest start hour allowed for epoch 1 when the modem is enabled, not as a
        /// detection threshold.
        /// </summary>
        private const int DEFAULT_THRESHOLD = 20;
        private readonly static TimeSpan DURATION_MIN = TimeSpan.FromMinutes(1d);
        private readonly static TimeSpan DURATION_MAX = TimeSpan.FromHours(5d);
        /// <summary>
        /// Start times in the first five minutes after midnight (00:00 through 00:05 inclusive) are
        /// moved to 00:06 by the Epoch1StartDate setter.
        /// </summary>
        private readonly static TimeSpan LOGGER_MAINTENANCE = TimeSpan.FromMinutes(5d);

        private int m_Epoch1Threshold;
        private int m_Epoch2Threshold;
        private int m_Epoch3Threshold;
        private DateTime m_Epoch1StartDate;
        private DateTime m_Epoch2StartDate;
        private DateTime m_Epoch3StartDate;
        private bool m_Epoch2Enabled;
        private bool m_Epoch3Enabled;
        private DateTime m_DurationDate;
        private TimeSpan m_DurationTimespan;
        private int m_SecondsPerHistogram;
        private bool m_ProgramSuccess;
        private bool m_CommsProgramSuccess;
        private string m_ProgramStatusMessage;
        private bool m_DisplayCommsStatus;
        private bool m_Epoch1Error;
        private bool m_Epoch2Error;
        private bool m_Epoch3Error;
        private bool m_ConfigNameError;
        private bool m_CanEdit;
        private bool m_canProgram;
        private bool m_DisplayReadbackerror;

        public Configuration SelectedConfig
        {
            get
            {
                return this.m_SelectedConfig;
            }
            set
            {
                // These two flags are cleared even when the assigned value is null and nothing
                // else changes.
                this.DisplayCommsStatus = false;
                this.ConfigNameError = false;

                // A null config is ignored and keeps the previous selection, so the constructor
                // and ReadFromCommsDevice can pass a missing result straight in.
                if (value == null)
                {
                    return;
                }

                m_SelectedConfig = value;

                // The stored "Default" name is renamed on the entity object itself, so any other
                // holder of this entity sees the localized name too.
                if (m_SelectedConfig.name == "Default")
                {
                    m_SelectedConfig.name = Properties.Resources.sDefault;
                }

                //populate Main form fields
                try
                {
                    Int64 configID = value.guid;

                    // A guid of -1 marks an unsaved configuration, which gets the placeholder
                    // name; SetConfigName at the end of this setter overwrites ConfigName in both
                    // branches.
                    if (value.guid == -1)
                    {
                        this.ConfigName = Properties.Resources.sConfigName;
                        this.CreatingNewConfig = true;
                    }
                    else
                    {
                        this.ConfigName = value.name;
                        this.CreatingNewConfig = false;
                    }

                    this.CanDeleteConfig = true;
                    // Configuration guid 0 is the one the constructor loads as the default, and it
                    // cannot be deleted.
                    if (configID == 0)
                    {
                        this.CanDeleteConfig = false;
                    }

                    this.DurationTimespan = TimeSpan.FromSeconds(value.duration);
                    // Assigning DurationDate pushes its time of day into DurationTimespan, so the
                    // duration just read from the configuration is replaced by 15 minutes. This
                    // matches the fixed 900 seconds that SaveConfig writes.
                    this.DurationDate = new DateTime(2000, 1, 1, 0, 15, 0); //To reset the duration timespan to get the correct duration
                    this.SecondsPerHistogram = (int)value.max_seconds_histogram;
                    int cnt = 0;
                    // Both flags are forced on before the epochs are read, so a configuration with
                    // a single epoch still leaves epochs 2 and 3 enabled.
                    this.Epoch2Enabled = this.Epoch3Enabled = true; //reset this in case we load an older config

                    if (value.EpochConfigurations.Any())
                    {
                        // Epochs are ranked by start hour only: the first becomes epoch 1, the
                        // second becomes epoch 2, and every later one overwrites epoch 3, so only
                        // the last one is kept. A null start_time throws here and lands in the
                        // outer catch, which leaves the form partly loaded.
                        foreach (var epoch in value.EpochConfigurations.OrderBy(e => e.start_time.Value.Hour))
                        {
                            if (cnt == 0)
                            {
                                this.Epoch1StartDate = (DateTime)epoch.start_time;
                                this.Epoch1Threshold = (int)epoch.Threshold;
                            }
                            else if (cnt == 1)
                            {
                                this.Epoch2Enabled = true;
                                this.Epoch2StartDate = (DateTime)epoch.start_time;
                                this.Epoch2Threshold = (int)epoch.Threshold;
                            }
                            else
                            {
                                this.Epoch3Enabled = true;
                                this.Epoch3StartDate = (DateTime)epoch.start_time;
                                this.Epoch3Threshold = (int)epoch.Threshold;
                            }
                            cnt++;
                        }
                    }
                    else
                    {
                        // With no epochs stored, the start time is taken from the name, e.g.
                        // "S06H30" becomes " 06H30", then "06H30", then "06:30", which Convert
                        // parses as today at 06:30. A name that doesn't parse leaves
                        // Epoch1StartDate as it was, with no message.
                        try
                        {
                            //Do it this way because sometimes Excel will 'swap' characters
                            string temp = value.name.Replace('S', ' ').Trim();
                            temp = temp.Replace('H', ':').Trim();
                            this.Epoch1StartDate = Convert.ToDateTime(temp);
                        }
                        catch { }
                    }

                    //set modem properties
                    try
                    {
                        // The epoch start times above were clamped before this ModemVM existed, so
                        // their hour cap used the previous ModemVM's modem state, or 21 on the
                        // first load. A failure here is swallowed and keeps the old ModemVM.
                        this.ModemVM = new ModemViewModel(this.SelectedConfig);
                        this.ModemMode = true;
                    }
                    catch { }

                }
                catch (Exception e)
                {
                    // faulty data (e.g. an epoch without a start time) leaves the form part loaded: say so
                    Toast t = new Toast();
                    t.DisplayName = Properties.Resources.sCFGFailed + " - " + e.Message;
                    Mediator.PostMessage(MessageKeys.ShowToast, t);
                }

                // Runs after the try block, so editing is enabled and the name is regenerated from
                // Epoch1StartDate even when loading failed partway.
                canEdit = true;
                SetConfigName();
                this.OnPropertyChanged(() => SelectedConfig);
            }
        }

        public string ConfigName
        {
            get
            {
                return m_ConfigName;
            }
            set
            {
                m_ConfigName = value;
                this.OnPropertyChanged(() => ConfigName);
            }
        }

        public CommandViewModel ProgramCommand
        {
            get
            {
                return m_ProgramCommand;
            }
            set
            {
                m_ProgramCommand = value;
                this.OnPropertyChanged(() => ProgramCommand);
            }
        }

        public CommandViewModel SaveConfigCommand
        {
            get
            {
                return m_SaveConfigCommand;
            }
            set
            {
                m_SaveConfigCommand = value;
                this.OnPropertyChanged(() => SaveConfigCommand);
            }
        }

        public CommandViewModel LoadCommand
        {
            get
            {
                return m_LoadCommand;
            }
            set
            {
                m_LoadCommand = value;
                this.OnPropertyChanged(() => LoadCommand);
            }
        }

        public bool ShowModem
        {
            get
            {
                return m_ShowModem;
            }
            set
            {
                m_ShowModem = value;
                this.OnPropertyChanged(() => ShowModem);
            }
        }

        public bool ModemMode
        {
            get
            {
                return m_ModemMode;
            }
            set
            {
                m_ModemMode = value;
                if (value)
                {
                    // Turning the modem on always schedules the first transmission one day from
                    // now and overrides any value the new ModemVM read from the configuration.
                    this.ShowModem = true;

                    this.ModemVM.FirstTransmission = DateTime.Now.AddDays(1d);
                }

                // ModemVM is dereferenced without a null check, so ModemMode must not be set
                // before ModemVM exists.
                this.ModemVM.ModemEnabled = this.ModemMode;

                this.OnPropertyChanged(() => ModemMode);
            }
        }

        public bool AutoReadback
        {
            get
            {
                return m_AutoReadback;
            }
            set
            {
                m_AutoReadback = value;
                this.OnPropertyChanged(() => AutoReadback);
            }
        }

        public bool CanAuto
        {
            get
            {
                return m_CanAuto;
            }
            set
            {
                m_CanAuto = value;
                this.OnPropertyChanged(() => CanAuto);
            }
        }

        public bool DisplayModem
        {
            get
            {
                return m_DisplayModem;
            }
            set
            {
                m_DisplayModem = value;
                this.OnPropertyChanged(() => DisplayModem);
            }
        }

        public bool CanDeleteConfig
        {
            get
            {
                return this.m_CanDeleteConfig;
            }
            set
            {
                m_CanDeleteConfig = value;
                this.OnPropertyChanged(() => CanDeleteConfig);
            }
        }

        public ModemViewModel ModemVM
        {
            get
            {
                return this.m_ModemVM;
            }
            set
            {
                this.m_ModemVM = value;
                this.OnPropertyChanged(() => ModemVM);
            }
        }

        public IPhocusRoutine Routine
        {
            get
            {
                return this.m_Routine;
            }
            set
            {
                this.m_Routine = value;
                this.OnPropertyChanged(() => Routine);
            }
        }

        public List<Logger> LoggerProgramList { get; set; }

        public int Epoch1Threshold
        {
            get
            {
                return m_Epoch1Threshold;
            }
            set
            {
                m_Epoch1Threshold = value;
                // Clamped to 1..99, e.g. 150 is stored as 99 and 0 as 1.
                if (m_Epoch1Threshold > 99)
                {
                    m_Epoch1Threshold = 99;
                }
                if (m_Epoch1Threshold < 1)
                {
                    m_Epoch1Threshold = 1;
                }
                // Epochs 2 and 3 have no clamping of their own; they take the clamped epoch-1
                // value here and are only set directly by SelectedConfig.
                this.Epoch2Threshold = m_Epoch1Threshold;    //when setting the threshold of epoch 1, set it for all epochs
                this.Epoch3Threshold = m_Epoch1Threshold;
                // Re-running the start-date setter reapplies the hour cap for the current modem
                // state and regenerates the config name.
                this.Epoch1StartDate = this.Epoch1StartDate;    //adjust for modem settings

                this.OnPropertyChanged(() => Epoch1Threshold);
            }
        }

        public int Epoch2Threshold
        {
            get
            {
                return m_Epoch2Threshold;
            }
            set
            {
                m_Epoch2Threshold = value;
                this.OnPropertyChanged(() => Epoch2Threshold);
            }
        }

        public int Epoch3Threshold
        {
            get
            {
                return m_Epoch3Threshold;
            }
            set
            {
                m_Epoch3Threshold = value;
                this.OnPropertyChanged(() => Epoch3Threshold);
            }
        }

        public DateTime Epoch1StartDate
        {
            get
            {
                return m_Epoch1StartDate;
            }
            set
            {
                // A start whose one-duration window would pass midnight is rejected outright and
                // the old start is kept, e.g. 23:50 with 15 minutes ends at 00:05. The check also
                // clears DisplayCommsStatus as a side effect.
                if (TimespanCrossesMidnight(value, DurationTimespan)) 
                    return;

                // A start between 00:00 and 00:05 inclusive keeps its date and moves to 00:06,
                // e.g. 00:03 becomes 00:06.
                m_Epoch1StartDate = value.TimeOfDay >= TimeSpan.Zero && value.TimeOfDay <= LOGGER_MAINTENANCE
                                        ? value.Subtract(value.TimeOfDay).AddMinutes(6)
                                        : value;

                if ((value.Hour == 0) && (value.Minute > 6))
                {
                    m_Epoch1StartDate = value;
                }

                // Only ever turns epochs on: if two or three back-to-back durations would pass
                // midnight, the matching epoch is enabled, and it is never disabled here.
                if (TimespanCrossesMidnight(m_Epoch1StartDate, TimeSpan.FromTicks(this.DurationTimespan.Ticks * 2)))
                    this.Epoch2Enabled = true;
                if (TimespanCrossesMidnight(m_Epoch1StartDate, TimeSpan.FromTicks(this.DurationTimespan.Ticks * 3)))
                    this.Epoch3Enabled = true;

                // The cap is 20 with the modem enabled and 21 otherwise.
                int max_time = 0; //for Modem HMD, limit epoch1.

                if ((this.ModemVM != null) && (this.ModemVM.ModemEnabled))
                {
                    max_time = DEFAULT_THRESHOLD;
                }
                else
                { //Not sure why these are different..must be due to summer time changes.
                    max_time = 21; //for no modem (Midnight - 9pm)
                }

                // Starts later than the cap keep their minutes and move to the cap hour, e.g.
                // 22:30 with no modem becomes 00:30 and then 21:30. A start of 21:45 with the
                // modem on stays at 21:45 only if the hour is not above 20, so it becomes 20:45.
                if (m_Epoch1StartDate.Hour > (max_time))
                {
                    m_Epoch1StartDate = m_Epoch1StartDate.AddHours(-m_Epoch1StartDate.Hour);
                    m_Epoch1StartDate = m_Epoch1StartDate.AddHours(max_time);
                }

                //Update the other two
                this.Epoch2StartDate = this.Epoch2StartDate;

                // By this point the self-assignment of Epoch2StartDate has cascaded into epoch 2
                // and epoch 3, so both views refresh from the final epoch-1 value.
                this.OnPropertyChanged(() => Epoch1StartDate);
                this.SetConfigName();
            }
        }

        public DateTime Epoch2StartDate
        {
            get
            {
                return m_Epoch2StartDate;
            }
            set
            {
                // The assigned value is ignored: epoch 2 always starts one hour after epoch 1,
                // e.g. 06:30 gives 07:30. Callers assign the current value just to trigger this
                // recomputation.
                m_Epoch2StartDate = this.Epoch1StartDate.AddHours(1); //Span correct dat the time of day

                // Chains on so epoch 3 follows the new epoch-2 time.
                this.Epoch3StartDate = this.Epoch3StartDate;    //update this too...

                this.OnPropertyChanged(() => Epoch2StartDate);
            }
        }

        public DateTime Epoch3StartDate
        {
            get
            {
                return m_Epoch3StartDate;
            }
            set
            {
                // Also ignores the assigned value: epoch 3 is always one hour after epoch 2, e.g.
                // 06:30, 07:30, 08:30.
                m_Epoch3StartDate = this.Epoch2StartDate.AddHours(1); //Span correct dat the time of day
                this.OnPropertyChanged(() => Epoch3StartDate);
            }
        }

        public bool Epoch2Enabled
        {
            get { return m_Epoch2Enabled; }
            set
            {
                m_Epoch2Enabled = value;
                this.OnPropertyChanged(() => Epoch2Enabled);
                // The value computed from the duration is discarded by the Epoch2StartDate setter,
                // which uses one hour after epoch 1 instead.
                this.Epoch2StartDate = this.Epoch1StartDate.Add(this.DurationTimespan);
            }
        }

        public bool Epoch3Enabled
        {
            get { return m_Epoch3Enabled; }
            set
            {
                m_Epoch3Enabled = value;
                this.OnPropertyChanged(() => Epoch3Enabled);
                this.Epoch3StartDate = this.Epoch2StartDate.Add(this.DurationTimespan);
            }
        }

        public DateTime DurationDate
        {
            get
            {
                return m_DurationDate;
            }
            set
            {
                m_DurationDate = value;
                // Only the time of day counts as a duration: any hour above 5 becomes 05:00, e.g.
                // 07:10 becomes 05:00.
                if ((m_DurationDate.Hour > 5))
                    m_DurationDate = new DateTime(m_DurationDate.Year, m_DurationDate.Month, m_DurationDate.Day, 5, 0, 0); //5 hours duration max..

                // Catches 5-hour values with minutes, e.g. 05:20 becomes 05:00, while 04:59 passes
                // through unchanged.
                if ((m_DurationDate.Hour > 4) && (m_DurationDate.Minute > 0))
                    m_DurationDate = new DateTime(m_DurationDate.Year, m_DurationDate.Month, m_DurationDate.Day, 5, 0, 0); //5 hours duration max..

                // A zero duration becomes one minute.
                if ((m_DurationDate.Hour == 0) && (m_DurationDate.Minute == 0))
                    m_DurationDate = new DateTime(m_DurationDate.Year, m_DurationDate.Month, m_DurationDate.Day, 0, 1, 0); //1 min duration min

                // Setting DurationTimespan clamps again and re-runs the Epoch1StartDate setter, so
                // the start is rechecked against the new duration.
                this.DurationTimespan = m_DurationDate.TimeOfDay;

                this.OnPropertyChanged(() => DurationDate);
                this.OnPropertyChanged(() => Epoch1StartDate); //update event
            }
        }

        public TimeSpan DurationTimespan
        {
            get
            {
                return m_DurationTimespan;
            }
            set
            {
                m_DurationTimespan = value;
                // Clamped to 1 minute..5 hours, so durations assigned directly (e.g. from seconds
                // in SelectedConfig) follow the same limits as DurationDate.
                if (value < DURATION_MIN)
                {
                    m_DurationTimespan = DURATION_MIN;
                }
                if (value > DURATION_MAX)
                {
                    m_DurationTimespan = DURATION_MAX;
                }

                // A longer duration can make the current start cross midnight; in that case the
                // setter keeps the old start unchanged rather than moving it.
                this.Epoch1StartDate = this.Epoch1StartDate; //send update to overlap..

                this.OnPropertyChanged(() => DurationTimespan);
            }
        }

        public int SecondsPerHistogram
        {
            get
            {
                return m_SecondsPerHistogram;
            }
            set
            {
                m_SecondsPerHistogram = value;
                this.OnPropertyChanged(() => SecondsPerHistogram);
            }
        }

        public bool ProgramSuccess
        {
            get
            {
                return m_ProgramSuccess;
            }
            set
            {
                m_ProgramSuccess = value;
                this.OnPropertyChanged(() => ProgramSuccess);
            }
        }

        public bool CommsProgramSuccess
        {
            get
            {
                return m_CommsProgramSuccess;
            }
            set
            {
                m_CommsProgramSuccess = value;
                this.OnPropertyChanged(() => CommsProgramSuccess);
            }
        }

        public string ProgramStatusMessage
        {
            get
            {
                return m_ProgramStatusMessage;
            }
            set
            {
                m_ProgramStatusMessage = value;
                this.OnPropertyChanged(() => ProgramStatusMessage);
            }
        }

        public bool DisplayCommsStatus
        {
            get
            {
                return this.m_DisplayCommsStatus;
            }
            set
            {
                this.m_DisplayCommsStatus = value;
                this.OnPropertyChanged(() => DisplayCommsStatus);
            }
        }

        public bool Epoch1Error
        {
            get { return m_Epoch1Error; }
            set { m_Epoch1Error = value; this.OnPropertyChanged(() => Epoch1Error); }
        }

        public bool Epoch2Error
        {
            get { return m_Epoch2Error; }
            set { m_Epoch2Error = value; this.OnPropertyChanged(() => Epoch2Error); }
        }

        public bool Epoch3Error
        {
            get { return m_Epoch3Error; }
            set { m_Epoch3Error = value; this.OnPropertyChanged(() => Epoch3Error); }
        }

        public bool ConfigNameError
        {
            get
            {
                return this.m_ConfigNameError;
            }
            set
            {
                this.m_ConfigNameError = value;
                this.OnPropertyChanged(() => ConfigNameError);
            }
        }

        public bool canEdit
        {
            get
            {
                return this.m_CanEdit;
            }
            set
            {
                this.m_CanEdit = value;
                this.OnPropertyChanged(() => canEdit);
            }
        }

        public bool canProgram
        {
            get
            {
                return m_canProgram;
            }
            set
            {
                m_canProgram = value;
                this.OnPropertyChanged(() => canProgram);
            }
        }

        public bool DisplayReadBackError
        {
            get { return m_DisplayReadbackerror; }
            set { m_DisplayReadbackerror = value; this.OnPropertyChanged(() => DisplayReadBackError); }
        }


        #region Constructor
        /// <summary>
        /// The commands are wired before any configuration is loaded. The database's guid-0
        /// configuration, with its epochs included, then goes through the SelectedConfig setter, so
        /// all field population and clamping happens there.
        /// </summary>
        public ProgramViewModel(SynchronizationContext context, Configuration SavedConfig = null)
        {

            this.m_context = context;
            this.ProgramCommand = new CommandViewModel()
            {
                DisplayName = Properties.Resources.sProgramTitle,
                Description = Properties.Resources.sProgramTooltip,
                Command = new RelayCommand((p) => { this.Program(); })
            };


            this.SaveConfigCommand = new CommandViewModel()
            {
                DisplayName = Properties.Resources.sSaveConfigTitle,
                Description = Properties.Resources.sSaveConfigTooltip,
                Command = new RelayCommand((p) => { this.SaveConfig(); })
            };

            this.LoadCommand = new CommandViewModel()
            {
                DisplayName =  Properties.Resources.sLoadConfig,
                Description = Properties.Resources.sLoadConfig,
                Command = new RelayCommand((p) => { this.ReadFromCommsDevice(); })
            };

            this.LoggerProgramList = new List<Logger>();

            // The context is disposed once loading ends, so the loaded entity and its
            // EpochConfigurations are used detached after this block.
            using (SydeRexEntities dbContext = DbAdapter.GetNewAdapter())
            {
                // Configurations with a null or empty name are removed before the default is
                // picked.
                BadConfigs(dbContext);
                var defaultConfig = dbContext.Configurations.Include("EpochConfigurations").FirstOrDefault(p => p.guid == 0);
                // If no guid-0 row exists, FirstOrDefault gives null, the setter ignores it, and
                // the view model starts with no ModemVM.
                this.SelectedConfig = defaultConfig;
            }
            this.ProgramSuccess = this.CommsProgramSuccess = false;

            // These resets run after SelectedConfig, so they override the CreatingNewConfig value
            // the setter just derived.
            CreatingNewConfig =
            this.ConfigNameError =  this.Epoch3Error =  this.Epoch2Error = this.Epoch1Error = false;

            this.canProgram = true;
        }

        /// <summary>
        /// Leaves every field at its default: no commands, no ModemVM and no Routine, so Program
        /// and SaveConfig cannot run on an instance built this way.
        /// </summary>
        public ProgramViewModel()
        {
        }
        #endregion

        #region misc methods
        public virtual void Program()
        {
            // SaveConfig runs on the calling thread before the task starts. It can return null
            // when the name is rejected or the modem part fails, and that result is passed on as
            // it is.
            var config = this.SaveConfig();

            //Post a Toast message to the User
            Task doIt = new Task(() =>
            {
                // Everything inside the task runs on a thread-pool thread, so IsBusy, the status
                // message and the toast are set from off the UI thread.
                IsBusy = true;
                Toast t = new Toast();
                t.DisplayName = Properties.Resources.sProgramming;
                Mediator.PostMessage(MessageKeys.ShowToast, t);
                try
                {
                    RoutineResult r = new RoutineResult();
                    List<int> loggerSerials = new List<int>();
                    // The routine gets an empty serial list and fills the RoutineResult through
                    // ref; its boolean result alone decides success or failure.
                    this.CommsProgramSuccess = Routine.Program(loggerSerials, config, ref r);
                    IsBusy = false;
                    if (CommsProgramSuccess)
                    {
                        this.ProgramStatusMessage = Properties.Resources.sCommsDevice_Label
                                   + " - " + Properties.Resources.sConfigProgrammingSuccess + System.Environment.NewLine;

                    }
                    else
                    {

                        this.ProgramStatusMessage = Properties.Resources.sCommsDevice_Label
                                   + " - " + Properties.Resources.sConfigProgrammingFailed + System.Environment.NewLine;

                    }

                    // Each routine message is appended as one "key-value" line under the success
                    // or failure headline.
                    if (r.HasMessages)
                    {
                        foreach (var m in r.Messages)
                        {
                            this.ProgramStatusMessage += m.Key + "-" + m.Value + System.Environment.NewLine;
                        }
                    }

                    this.DisplayCommsStatus = true;
                }
                catch (Exception e)
                {
                    // Replaces any partial status text, and clears IsBusy so the busy indicator
                    // doesn't stay on after a thrown error.
                    this.ProgramStatusMessage = Properties.Resources.sConfigProgrammingFailed + " -" + e.Message;
                    this.DisplayCommsStatus = true;
                    IsBusy = false; //might as well stop the babysitter hanging.
                }
            });
            doIt.Start();
        }

        public void SetConfigName()
        {
            var sb = new StringBuilder();
            sb.Append("M");

            // The name is always "M" followed by the epoch-1 time, e.g. 06:30 gives "M06H30"; any
            // name the user typed is overwritten.
            ConfigName = sb.ToString() + Epoch1StartDate.ToString("HH'H'mm");
        }

        public Configuration SaveConfig()
        {
            //populate the configuration object with all the seetings we've changed.
            this.DisplayCommsStatus = false;

            // The name is regenerated before the check, so the comparison runs against the
            // generated "M..." name rather than the placeholder set by SelectedConfig.
            this.SetConfigName();
            if ((this.ConfigName == Properties.Resources.sConfigName) || (this.ConfigName == Properties.Resources.sDefault))
            {
                this.ConfigNameError = true;
            }
            else
            {
                this.ConfigNameError = false;
                Configuration config = null;

                //generate a new GUID that will always be unique
                Random rnd = new Random();
                // Random.Next(0, 1000) gives 0..999 with no check against existing rows, so two
                // saves can produce the same guid, including the reserved 0.
                int Rvalue = rnd.Next(0, 1000);

                // A new Configuration is built each time rather than editing SelectedConfig, and
                // its duration is fixed at 900 seconds (15 minutes) regardless of
                // DurationTimespan.
                config = new Configuration()
                {
                    name = ConfigName,
                    guid = Rvalue,// This should be unique enough
                    duration = 900,
                    max_seconds_histogram = this.SecondsPerHistogram,
                    auto_readback = this.AutoReadback,
                    survey_mode = false,
                    threshold = this.Epoch1Threshold,
                    driveby_id = 1 //Need to have a valid Driveby config setup in the database
                };

                //Configure the modem
                if (this.ModemVM.ModemEnabled || this.ModemVM.isSMS)
                {
                    // The modem part is built when the modem is enabled or SMS is selected. Any
                    // exception in here aborts the whole save with a toast and a null result.
                    try
                    {
                        //make sure there is no nulls
                        if (this.ModemVM.HostNumber == null || this.ModemVM.HostNumber == "")
                        {
                            // Blank numbers are replaced with a space, and a blank commission
                            // number with "0". These replacements are written back into ModemVM,
                            // so the screen shows them afterwards.
                            this.ModemVM.HostNumber = " ";
                        }
                        if (this.ModemVM.AlarmNumber == null || this.ModemVM.AlarmNumber == "")
                        {
                            this.ModemVM.AlarmNumber = " ";
                        }

                        if (this.ModemVM.CommissionNumber == null || this.ModemVM.CommissionNumber == "")
                        {
                            this.ModemVM.CommissionNumber = "0";
                        }

                        // The report time is 15 minutes after the epoch-1 start, matching the
                        // fixed 900-second duration, and the frequency is stored multiplied by
                        // ten. id is 0 here, so broadcast_id and SelectedModemID below are always
                        // 0.
                        BroadcastConfiguration mc = new BroadcastConfiguration()
                        {
                            id = 0,
                            host_phone = this.ModemVM.HostNumber,
                            alarm_phone = this.ModemVM.AlarmNumber,
                            retry_attempts = this.ModemVM.ModemRetryCount,
                            retry_delay = this.ModemVM.ModemRetryDelay,
                            onleak_event = this.ModemVM.ModemOnLeakChecked,
                            on_diagnostic_failure_event = this.ModemVM.ModemOnDiagnosticChecked,
                            commission_delay = this.ModemVM.CommissionDelay,
                            first_transmission = this.ModemVM.FirstTransmission,
                            report_time = this.Epoch1StartDate.Add(new TimeSpan(0, 15, 0)),
                            http_checked = this.ModemVM.HTTPChecked,
                            commission_number = this.ModemVM.CommissionNumber,
                            frequency = (short)(this.ModemVM.Frequency * 10),
                            dst_adjust = 0,
                            dst_date = DateTime.Now.AddDays(-1)
                        };

                        // 80 selects a daily schedule and 77 a days-of-week schedule; the numeric
                        // codes are kept as they are.
                        if (this.ModemVM.ModemEveryChecked)
                        {
                            mc.type = 80; //Every day
                        }
                        else
                        {
                            mc.type = 77; //Days of the week
                        }

                        mc.transmission_length = this.ModemVM.ReportPeriod;
                        // The report period is used both as the transmission length and as the
                        // broadcast day, cast to a byte.
                        mc.day_of_broadcast = (byte)this.ModemVM.ReportPeriod;

                        // SMS overrides the schedule chosen above: daily, length 7, day 7, with
                        // HTTP switched off.
                        if (this.ModemVM.isSMS)
                        {
                            mc.type = 80;
                            mc.transmission_length = 7;
                            mc.day_of_broadcast = 7;
                            mc.http_checked = false;
                        }

                        mc.domain = this.ModemVM.DomainName;
                        mc.path = this.ModemVM.Path;
                        // int.Parse throws on a null or non-numeric port, which goes to the catch
                        // below.
                        mc.port = int.Parse(this.ModemVM.Port);

                        config.BroadcastConfiguration = mc;
                        // Both the navigation property and the foreign key are set, and the same
                        // object is handed back to ModemVM.
                        config.broadcast_id = mc.id;

                        this.ModemVM.SelectedModemID = (int)mc.id;
                        this.ModemVM.ModemConfig = mc;
                    }
                    catch
                    {
                        // e.g. a port that is not a number: the configuration is not programmed without its modem part
                        Toast t = new Toast();
                        t.DisplayName = Properties.Resources.sModemConfigFailed;
                        Mediator.PostMessage(MessageKeys.ShowToast, t);
                        return null;
                    }
                }

                try
                {
                    // Clearing an empty collection on a new object; any exception is ignored.
                    config.EpochConfigurations.Clear();
                }
                catch { }

                //Add the three new epochs
                config.EpochConfigurations.Add(new EpochConfiguration()
                {
                    start_time = Epoch1StartDate,
                    Threshold = Epoch1Threshold
                });

                // Epoch 1 is always added. Epochs 2 and 3 are added only when enabled, each with
                // the start time derived one hour after the previous epoch.
                if (this.Epoch2Enabled)
                {
                    config.EpochConfigurations.Add(new EpochConfiguration()
                    {
                        start_time = this.Epoch2StartDate,
                        Threshold = this.Epoch2Threshold
                    });
                }

                if (this.Epoch3Enabled)
                {
                    config.EpochConfigurations.Add(new EpochConfiguration()
                    {
                        start_time = this.Epoch3StartDate,
                        Threshold = this.Epoch3Threshold
                    });
                }

                //Add a new drivebyConfig linked to this config (and also we need to make sure we have one - what if they delete it?? Turn drivebytime off..)
                config.DrivebyConfiguration = new DrivebyConfiguration()
                {
                    days = 0,
                    enabled = false,
                    interval = 5,
                    end_time = new DateTime(DateTime.Now.Date.Year, DateTime.Now.Date.Month, DateTime.Now.Date.Day, 12, 0, 0),
                    start_time = new DateTime(DateTime.Now.Date.Year, DateTime.Now.Date.Month, DateTime.Now.Date.Day, 8, 0, 0),
                    id = 1 //This database must contain the master driveby config..
                };

                // The driveby part is always disabled and set to 08:00–12:00 today with interval
                // 5, linked to driveby id 1 as the row the existing comments expect in the
                // database.
                return config;
            }
            return null;

        }

        /// <summary>
        /// Deletes every configuration whose name is null or empty and saves. A failed save shows a
        /// toast with a fixed English text, and any earlier failure, such as the query itself, is
        /// swallowed silently.
        /// </summary>
        private static void BadConfigs(SydeRexEntities dbContext)
        {
            try
            {
                foreach (var x in dbContext.Configurations.Where(c => c.name == "" || c.name == null).ToList())
                {
                    dbContext.Configurations.Remove(x);
                }

                try
                {
                    dbContext.SaveChanges();
                }
                catch (Exception)
                {
                    Toast t = new Toast();
                    t.DisplayName = "Failed to update database, failed to remove config";
                    Mediator.PostMessage(MessageKeys.ShowToast, t);
                }
            }
            catch { }

        }

        public bool TimespanCrossesMidnight(DateTime startTime, TimeSpan timePeriod)
        {
            // The status flag is cleared on every check, so each start-date change also hides the
            // last programming status.
            this.DisplayCommsStatus = false;
            DateTime endTime = startTime.Add(timePeriod);

            // Compares times of day only, e.g. 23:30 plus 1 hour ends at 00:30, and 23:30 > 00:30
            // gives true. A period of zero or a whole number of days ends at the same time of day
            // and gives false.
            return startTime.TimeOfDay > endTime.TimeOfDay;
        }

        /// <summary>
        /// Returns true only when the device returned a configuration, which then goes through
        /// SelectedConfig like a loaded one. A null result returns false without raising the error
        /// flag, while an exception raises it and is logged.
        /// </summary>
        public bool ReadFromCommsDevice()
        {
            try
            {
                this.DisplayReadBackError = false; //reset
                var config = Device.ReadDeviceConfig();
                if (config != null)
                {
                    this.SelectedConfig = config;
                    return true;
                }
            }
            catch (Exception e)
            {
                this.DisplayReadBackError = true;
                Log.Error("Read config", e);
            }


            return false;
        }


        #endregion
        #region Messaging
        /// <summary>
        /// Mediator sink for connection messages: a newly attached device re-enables programming.
        /// </summary>
        [MediatorMessageSink(MessageKeys.LoggerConnected)]
        public void DeviceConnected(ConnectionArgs e)
        {
            //Note: This is only called if a new device is connected to say, a USB port, not an already connected device.

            canProgram = true;
        }

        [MediatorMessageSink(MessageKeys.LoggerDisconnected)]
        public void DeviceDisConnected(ConnectionArgs e)
        {
            // Disabling programming and cancelling any readback in progress happen together on a
            // disconnect message.
            canProgram = false;

            Device.CancelReadback();
        }
        #endregion
    }
}
