// Stands in for the comms device and its loggers: answers each request line as the device would, with
// `KEY: value` lines and a closing `*NNN text` line, on the state loaded from the data file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DeviceSimulator
{
    public class Simulator
    {
        #region Wire details of the 003 commands

        private const string MODE = "MODE", CHG = "CHG", AUTOWAKE = "AUTOWAKE", LI = "LI", RECDL = "RECDL", RECC = "RECC", FIND = "FIND";

        // LI: identity of the comms device (`/LI`) or of the awake targeted logger (`LI`).
        private static void IdentityReply(Unit unit, List<string> reply)
        {
            Add(reply, "SERIAL", unit.SerialText);
            Add(reply, "PRODUCT", unit.Product);
            Add(reply, "VERSION", unit.Version);
        }

        // FIND: one key per logger in radio range, `LOGGER <n>: <hex serial>`.
        private static void FindReply(IEnumerable<Unit> loggers, List<string> reply)
        {
            int i = 0;
            foreach (Unit logger in loggers) Add(reply, "LOGGER " + (++i), logger.SerialText);
        }

        // RECDL: the report text the program logs.
        private static void RecDLReply(Unit logger, int count, List<string> reply)
        {
            Add(reply, "REPORT", string.Format("{0} records from {1}", count, logger.SerialText));
        }

        // CFG field 2 (ConfigFlagEnum): DRIVEBY = 2.
        private static string ConfigFlags(bool driveBy)
        {
            return driveBy ? "2" : "0";
        }

        // CORDUMP `!` line: 4 hex digits per signed 16-bit sample, most significant first, noise samples then radio samples.
        private static string AudioLine(Sound s)
        {
            var sb = new StringBuilder("!");
            AppendSamples(sb, s.NoiseSamples, s.NoiseRate, s.NoiseBits, s.Tone, s.Id);
            AppendSamples(sb, s.RadioSamples, s.RadioRate, s.RadioBits, s.Tone * 2, s.Id + 1);
            return sb.ToString();
        }

        #endregion

        // Result codes (005 ResultCodes).
        private const int OK = 200, OVERFLOW_ERROR = 202, PARAM_OMITTED = 204, PARAM_BAD = 205, NO_LOG = 213,
            NOT_SUPPORTED = 214, UNKNOWN_COMMAND = 220, TERMINAL_TIMEOUT = 221, RX_TIMEOUT = 153, RX_WAKEUP_FAILED = 155;
        private static readonly Dictionary<int, string> CODE_TEXT = new Dictionary<int, string>
        {
            { OK, "OK" }, { OVERFLOW_ERROR, "OVERFLOW" }, { PARAM_OMITTED, "PARAM OMITTED" }, { PARAM_BAD, "PARAM BAD" },
            { NO_LOG, "NO LOG" }, { NOT_SUPPORTED, "NOT SUPPORTED" }, { UNKNOWN_COMMAND, "UNKNOWN COMMAND" },
            { TERMINAL_TIMEOUT, "TERMINAL TIMEOUT" }, { RX_TIMEOUT, "RX TIMEOUT" }, { RX_WAKEUP_FAILED, "WAKEUP FAILED" },
        };

        // Configuration commands: group (L logger, P product, C comms, M modem, H http), factory values as wire
        // text, and the reply key of each value. [config] lines of the data file replace the factory values.
        private static readonly string[][] CONFIG =
        {
            new[] { "CFGPRODUCT", "P", "0x0202", "PRODUCT" },
            new[] { "CFGEPOCH", "L", "19,18,17,75,60,40,17,1,900", "TH4,TH3,TH2,CNT4,CNT3,CNT2,OUTLIER THRESH,MAX PER DAY,LENGTH" },
            new[] { "CFGSCH", "L", "2,30,3,30,4,30,0", "EPOCH 1 HOURS,EPOCH 1 MINUTES,EPOCH 2 HOURS,EPOCH 2 MINUTES,EPOCH 3 HOURS,EPOCH 3 MINUTES,RECORD ALL" },
            new[] { "CFGMISC", "L", "0,0,$0,1,0,3", "CONFIG GUID,RADIO CHANNEL,NAME,RECORD AFTER EPOCH 1,RECORD ON LEAK,ROL THRESHOLD" },
            new[] { "CFGCOR", "L", "15,10,0", "NOISE SECS,RADIO SECS,FM FREQ" },
            new[] { "CFGDRIVEBY", "L", "0,8,0,12,0,5", "DRIVE-BY,START HOUR,START MINUTE,END HOUR,END MINUTE,TX INTERVAL" },
            new[] { "CFGWEEK", "L", "0", "DAYS" },
            new[] { "CFGEPOCHHYQ", "L", "19,18,17,75,60,40,17,0,900", "TH4,TH3,TH2,CNT4,CNT3,CNT2,OUTLIER THRESH,MAX PER DAY,LENGTH" },
            new[] { "CFGCORHYQ", "L", "30,10,0", "NOISE SECS,RADIO SECS,FM FREQ" },
            new[] { "COMMSCONFIG", "C", "0,30,0,0,10,0,3,5,0,1", "LCD LANGUAGE,LCD TIME OUT,TIMEZONE HRS,TIMEZONE MINS,SHUTDOWN MINS,NON PROD,AUTO DOWNLOAD THRESH,COMMISSIONING DELAY,ROP,GPS LOCK" },
            new[] { "CFGMDM", "M", "$0,$0,300,60,$0", "HOST NUMBER,ALARM NUMBER,HOME REG TIMEOUT,ROAMING REG TIMEOUT,COMM NUMBER" },
            new[] { "CFGMDMSCH", "M", "H,7,1,1,25,1,0", "REPORT TYPE,PERIOD,DAY,MONTH,YEAR,HTTP,SMS" },
            new[] { "CFGMDMRETRY", "M", "3,10", "RETRIES,DELAY MINS" },
            new[] { "CFGREPORT", "M", "1,7,0,120", "REPORT,HOUR,MINUTE,PERIOD MINS" },
            new[] { "CFGSYNC", "M", "$0,0,1,1,25,0", "DOMAIN,OFFSET,DAY,MONTH,YEAR,DST ADJUST" },
            new[] { "CFGSMS", "M", "0,0,0,0,0", "HOST NUMBER,ALARM NUMBER,TX DAY,TX PERIOD,TIME SYNC" },
            new[] { "MDMCOMMISSION", "M", "0,0,3,10", "HOUR,MINUTE,RETRIES,DELAY MINS" },
            new[] { "CFGHTTP", "H", "60,60,60,$0,$0,80,2,8,2,4", "SERVER RESPONSE,SERVER TRANSACTION,IP TIMEOUT,HTTP DOMAIN,HTTP PATH,HTTP PORT,NOISE RATE,NOISE DEPTH,RADIO RATE,RADIO DEPTH" },
            new[] { "CFGHTTPHYQ", "H", "60,60,60,$0,$0,80,2,8,2,4", "SERVER RESPONSE,SERVER TRANSACTION,IP TIMEOUT,HTTP DOMAIN,HTTP PATH,HTTP PORT,NOISE RATE,NOISE DEPTH,RADIO RATE,RADIO DEPTH" },
        };
        // Commands that set groups back to their factory values, and those that copy groups to the targeted logger.
        private static readonly Dictionary<string, string> RESETS = new Dictionary<string, string>
        {
            { "CFGCLEAR", "LPMH" }, { "CFGRESET", "L" }, { "CFGMDMRESET", "M" }, { "CFGHTTPRESET", "H" },
        };
        private static readonly Dictionary<string, string> WRITES = new Dictionary<string, string>
        {
            { "CFGWRITE", "LP" }, { "CFGMDMWRITE", "M" }, { "CFGHTTPWRITE", "H" }, { "CFGSYNCWRITE", "M" },
        };
        private static readonly Regex SPLIT = new Regex(@"(?<!\$),");
        private const int FS_PAGES = 8192, FS_PAGE_SIZE = 264;

        private readonly DataFile m_Data;
        private readonly Unit m_Device;
        private readonly Func<byte[]> m_RequestBuffer;
        private readonly Dictionary<string, string> m_Switches = new Dictionary<string, string>();
        private readonly Dictionary<int, string> m_Scripts = new Dictionary<int, string>();
        private Unit m_Target, m_Awake;
        private int m_ReadIndex;

        public Simulator(DataFile data, Func<byte[]> requestBuffer)
        {
            m_Data = data;
            m_Device = data.Device;
            m_RequestBuffer = requestBuffer;
            m_Switches[MODE] = Setting("mode", "1");
            m_Switches[CHG] = Setting("chg", "1");
            m_Switches[AUTOWAKE] = Setting("autowake", "1");
            m_Switches["STAYAWAKE"] = "";
            foreach (Unit unit in data.Loggers.Concat(new[] { m_Device }))
            {
                Reset(unit, "LPCMH");
            }
        }

        private string Setting(string key, string value)
        {
            string given;
            return m_Data.Settings.TryGetValue(key, out given) ? given : value;
        }

        private string Factory(string[] row)
        {
            string given;
            return m_Data.Config.TryGetValue(row[0], out given) ? given : row[2];
        }

        private void Reset(Unit unit, string groups)
        {
            foreach (string[] row in CONFIG.Where(r => groups.Contains(r[1])))
            {
                unit.Config[row[0]] = SPLIT.Split(Factory(row));
            }
        }

        // One request (without its `\r`) -> the reply lines, the last one `*NNN text`.
        public List<string> Handle(string request)
        {
            var reply = new List<string>();
            bool toDevice = request.StartsWith("/");
            string body = toDevice ? request.Substring(1) : request;
            int eq = body.IndexOf('=');
            string command = (eq < 0 ? body : body.Substring(0, eq)).Trim().TrimEnd('?').ToUpperInvariant();
            string[] values = eq < 0 ? null : SPLIT.Split(body.Substring(eq + 1));
            int code;
            try
            {
                code = request.Length > 80 ? OVERFLOW_ERROR : Dispatch(command, values, toDevice, reply);
            }
            catch (FormatException)
            {
                reply.Clear();
                code = PARAM_BAD;
            }
            reply.Add(string.Format("*{0} {1}", code, CODE_TEXT[code]));
            return reply;
        }

        private int Dispatch(string command, string[] values, bool toDevice, List<string> reply)
        {
            int code = OK;
            Unit unit;
            string[] row = CONFIG.FirstOrDefault(r => r[0] == command);
            switch (command)
            {
                case MODE:
                case CHG:
                case AUTOWAKE:
                    if (values == null) Add(reply, command, m_Switches[command]);
                    else m_Switches[command] = values[0];
                    return OK;
                case "TARGET":
                    if (values == null)
                    {
                        Add(reply, command, m_Target == null ? "0" : m_Target.SerialText);
                        return OK;
                    }
                    int serial = Convert.ToInt32(values[0].Replace("0x", ""), 16);
                    m_Target = m_Data.Loggers.FirstOrDefault(l => l.Serial == serial) ?? new Unit { Serial = serial, SerialText = serial.ToString("X"), InRange = false };
                    m_Awake = null;
                    return OK;
                case "WAKE":
                    if (m_Target == null || !m_Target.InRange) return RX_WAKEUP_FAILED;
                    m_Awake = m_Target;
                    return OK;
                case FIND:
                    FindReply(m_Data.Loggers.Where(l => l.InRange), reply);
                    return OK;
                case "STAYAWAKE":
                    if (Logger(out code) != null && values != null) m_Switches[command] = values[0];
                    return code;
                case LI:
                    unit = toDevice ? m_Device : Logger(out code);
                    if (unit == null) return code;
                    IdentityReply(unit, reply);
                    return OK;
                case "RTC":
                    unit = toDevice ? m_Device : Logger(out code);
                    if (unit == null) return code;
                    if (values != null && values.Length == 6)
                    {
                        unit.ClockOffset = DateTime.ParseExact(string.Join(",", values), "dd,MM,yy,HH,mm,ss", CultureInfo.InvariantCulture) - DateTime.Now;
                        unit.ClockStatus = 'S';
                    }
                    else if (values != null)
                    {
                        // RTC=<parameter>: the unit takes the comms device's clock.
                        unit.ClockOffset = m_Device.ClockOffset;
                        unit.ClockStatus = 'S';
                    }
                    Add(reply, command, unit.Now.ToString(DataFile.TIME_FORMAT, CultureInfo.InvariantCulture) + " " + unit.ClockStatus);
                    return OK;
                case RECC:
                    m_Device.Records.Clear();
                    m_ReadIndex = 0;
                    return OK;
                case "RECRESET":
                    m_ReadIndex = 0;
                    return OK;
                case "RECREAD":
                    if (m_ReadIndex >= m_Device.Records.Count) return NO_LOG;
                    reply.AddRange(m_Device.Records[m_ReadIndex++]);
                    return OK;
                case RECDL:
                    if ((unit = Logger(out code)) == null) return code;
                    m_Device.Records.AddRange(unit.Records);
                    RecDLReply(unit, unit.Records.Count, reply);
                    return OK;
                case "CORDL":
                    if ((unit = Logger(out code)) == null) return code;
                    m_Device.Sounds.AddRange(unit.Sounds);
                    Add(reply, "FILES", unit.Sounds.Count.ToString());
                    return OK;
                case "FSCLEAR":
                    m_Device.Sounds.Clear();
                    return OK;
                case "FSDIR":
                    int used = 0;
                    for (int i = 0; i < m_Device.Sounds.Count; i++)
                    {
                        Sound s = m_Device.Sounds[i];
                        int size = (s.NoiseSamples + s.RadioSamples) * 2;
                        used += (size + FS_PAGE_SIZE - 1) / FS_PAGE_SIZE;
                        Add(reply, i.ToString(), string.Format("{0}\tAudio recording ({1:X}, {2})", size, s.Id, s.Time.ToString(DataFile.TIME_FORMAT, CultureInfo.InvariantCulture)));
                    }
                    Add(reply, "FREE", (FS_PAGES - used) + " pages");
                    return OK;
                case "CORDUMP":
                case "CORMETA":
                    int index;
                    if (values == null) return PARAM_OMITTED;
                    if (!int.TryParse(values[0], out index) || index < 0 || index >= m_Device.Sounds.Count) return PARAM_BAD;
                    Sound sound = m_Device.Sounds[index];
                    if (command == "CORDUMP")
                    {
                        reply.Add(AudioLine(sound));
                        return OK;
                    }
                    Add(reply, "NOISE SAMPLES", sound.NoiseSamples.ToString());
                    Add(reply, "NOISE RATE", sound.NoiseRate.ToString());
                    Add(reply, "NOISE BITS", sound.NoiseBits.ToString());
                    Add(reply, "RADIO SAMPLES", sound.RadioSamples.ToString());
                    Add(reply, "RADIO RATE", sound.RadioRate.ToString());
                    Add(reply, "RADIO BITS", sound.RadioBits.ToString());
                    return OK;
                case "SCRIPTLOAD":
                    int number;
                    if (values == null)
                    {
                        // The query lists the held scripts, one line each, their CRs shown as spaces.
                        foreach (var s in m_Scripts.OrderBy(s => s.Key)) Add(reply, "SCRIPT " + s.Key, s.Value.Replace('\r', ' ').Trim());
                        return OK;
                    }
                    if (!int.TryParse(values[0], out number)) return PARAM_BAD;
                    byte[] script = m_RequestBuffer();
                    if (script.Length == 0) return TERMINAL_TIMEOUT;
                    m_Scripts[number] = Encoding.GetEncoding(28591).GetString(script);
                    Add(reply, "SCRIPT " + number, script.Length + " bytes");
                    return OK;
                case "CFG":
                    unit = toDevice ? m_Device : Logger(out code);
                    if (unit == null) return code;
                    if (values != null) return NOT_SUPPORTED;
                    ConfigReply(unit, reply);
                    return OK;
            }
            if (RESETS.ContainsKey(command))
            {
                if ((unit = toDevice ? m_Device : Logger(out code)) == null) return code;
                Reset(unit, RESETS[command]);
                return OK;
            }
            if (WRITES.ContainsKey(command))
            {
                if ((unit = Logger(out code)) == null) return code;
                foreach (string[] r in CONFIG.Where(r => WRITES[command].Contains(r[1])))
                {
                    unit.Config[r[0]] = (string[])m_Device.Config[r[0]].Clone();
                }
                return OK;
            }
            if (row == null)
            {
                return UNKNOWN_COMMAND;
            }
            unit = toDevice ? m_Device : Logger(out code);
            if (unit == null) return code;
            if (values != null)
            {
                // Empty slots (read-only or unchanged fields) keep their value.
                string[] old = unit.Config[command];
                unit.Config[command] = Enumerable.Range(0, Math.Max(old.Length, values.Length))
                    .Select(i => i < values.Length && values[i].Length > 0 ? values[i] : i < old.Length ? old[i] : "").ToArray();
                return OK;
            }
            string[] keys = row[3].Split(',');
            for (int i = 0; i < keys.Length; i++) Add(reply, keys[i], Value(unit, command, i));
            if (command == "CFGSCH")
            {
                var flags = new List<string>();
                if (Value(unit, "CFGSCH", 6) == "1") flags.Add("RUN_ALL");
                if (Value(unit, "CFGDRIVEBY", 0) == "1") flags.Add("DRIVEBY");
                Add(reply, "FLAGS", flags.Count == 0 ? "NONE" : string.Join(" ", flags));
            }
            else if (command == "CFGMDM")
            {
                Add(reply, "TX START DATE", string.Join("/", new[] { 2, 3, 4 }.Select(i => Int(Value(unit, "CFGMDMSCH", i)).ToString("D2"))));
                Add(reply, "TX FLAGS", Value(unit, "CFGMDMSCH", 5) == "1" ? "HTTP" : "SMS");
            }
            return OK;
        }

        // The awake targeted logger; with auto-wake on, a targeted logger in range wakes on its first command.
        private Unit Logger(out int code)
        {
            code = OK;
            if (m_Target != null && m_Target.InRange && (m_Awake == m_Target || m_Switches[AUTOWAKE] == "1"))
            {
                return m_Awake = m_Target;
            }
            code = RX_TIMEOUT;
            return null;
        }

        // CFG: the 25 values in the order of ConfigCommand's fields, then the product.
        private void ConfigReply(Unit u, List<string> reply)
        {
            Add(reply, "CONFIG GUID", Value(u, "CFGMISC", 0));
            Add(reply, "FLAGS", ConfigFlags(Value(u, "CFGDRIVEBY", 0) == "1"));
            Add(reply, "EPOCH 1", Time(u, "CFGSCH", 0));
            Add(reply, "EPOCH 2", Time(u, "CFGSCH", 2));
            Add(reply, "EPOCH 3", Time(u, "CFGSCH", 4));
            Add(reply, "REPORT TIME", Time(u, "CFGREPORT", 1));
            Add(reply, "REPORT PERIOD", Value(u, "CFGREPORT", 3));
            Add(reply, "DRIVE-BY START", Time(u, "CFGDRIVEBY", 1));
            Add(reply, "DRIVE-BY END", Time(u, "CFGDRIVEBY", 3));
            Add(reply, "DRIVE-BY INTERVAL", Value(u, "CFGDRIVEBY", 5));
            Add(reply, "MAX PER DAY", Value(u, "CFGEPOCH", 7));
            Add(reply, "LENGTH", Value(u, "CFGEPOCH", 8));
            Add(reply, "OUTLIER THRESH", Value(u, "CFGEPOCH", 6));
            for (int i = 2; i >= 0; i--) Add(reply, "TH" + (4 - i), Value(u, "CFGEPOCH", i));
            for (int i = 5; i >= 3; i--) Add(reply, "CNT" + (7 - i), Value(u, "CFGEPOCH", i));
            Add(reply, "MAX SECS/HIST", Setting("max secs/hist", "60"));
            Add(reply, "DRIVE-BY DAYS", Int(Value(u, "CFGWEEK", 0)).ToString("X"));
            Add(reply, "NAME", Value(u, "CFGMISC", 2));
            Add(reply, "NOISE SECS", Value(u, "CFGCOR", 0));
            Add(reply, "RADIO SECS", Value(u, "CFGCOR", 1));
            Add(reply, "FM FREQUENCY", Value(u, "CFGCOR", 2) + " x 100kHz");
            Add(reply, "PRODUCT", Value(u, "CFGPRODUCT", 0));
        }

        // A stored value as the device shows it: `$x` escapes undone, `$0` empty.
        private static string Value(Unit unit, string command, int index)
        {
            string[] values = unit.Config[command];
            string text = index < values.Length ? values[index] : "";
            return Regex.Replace(text, @"\$(.)", m => m.Groups[1].Value == "0" ? "" : m.Groups[1].Value);
        }

        // hours and minutes at index and index + 1 as HH:mm; empty for an unused slot (-1).
        private static string Time(Unit unit, string command, int index)
        {
            int h = Int(Value(unit, command, index)), m = Int(Value(unit, command, index + 1));
            return h < 0 || m < 0 ? "" : string.Format("{0:D2}:{1:D2}", h % 24, m);
        }

        private static int Int(string text)
        {
            int value;
            return int.TryParse(text, out value) ? value : -1;
        }

        private static void Add(List<string> reply, string key, string value)
        {
            reply.Add(key + ": " + value);
        }

        // A tone plus some noise at the given rate and depth, reproducible per file.
        private static void AppendSamples(StringBuilder sb, int count, int rate, int bits, int hz, int seed)
        {
            var random = new Random(seed);
            double amplitude = (1 << (bits - 1)) - 1;
            for (int i = 0; i < count; i++)
            {
                double x = 0.5 * Math.Sin(2 * Math.PI * hz * i / rate) + 0.2 * (random.NextDouble() * 2 - 1);
                ushort sample = (ushort)(short)Math.Round(amplitude * x);
                sb.Append(sample.ToString("X4"));
            }
        }
    }
}
