// Stands in for the comms device and its loggers: their state, loaded from the data file named on the
// command line. Sections: [device], [config], [logger <hex serial>], and [record]/[sound] blocks that belong
// to the [device] or [logger] section above them; see sample-device.txt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace DeviceSimulator
{
    public class Sound
    {
        public int Id;
        public DateTime Time;
        public int NoiseSamples = 1000, NoiseRate = 5000, NoiseBits = 12;
        public int RadioSamples = 500, RadioRate = 5000, RadioBits = 12;
        public int Tone = 440;
    }

    // The comms device or one logger.
    public class Unit
    {
        public int Serial;
        public string SerialText;
        public string Product;
        public string Version = "1.0";
        public bool InRange = true;
        public TimeSpan ClockOffset;
        public char ClockStatus = 'U';
        public List<List<string>> Records = new List<List<string>>();
        public List<Sound> Sounds = new List<Sound>();
        public Dictionary<string, string[]> Config = new Dictionary<string, string[]>();

        public DateTime Now { get { return DateTime.Now + ClockOffset; } }
    }

    public class DataFile
    {
        public const string TIME_FORMAT = "dd/MM/yy HH:mm:ss";

        public Unit Device = new Unit { SerialText = "SIM00001", Product = "0x301", Version = "2.10" };
        public List<Unit> Loggers = new List<Unit>();
        public Dictionary<string, string> Settings = new Dictionary<string, string>();
        // Configuration lists as written by the programming commands, e.g. CFGEPOCH = 19,18,17,...
        public Dictionary<string, string> Config = new Dictionary<string, string>();

        public static DateTime ParseTime(string text)
        {
            return DateTime.ParseExact(text.Trim(), TIME_FORMAT, CultureInfo.InvariantCulture);
        }

        public static DataFile Load(string path)
        {
            var data = new DataFile();
            Unit unit = data.Device;
            string section = "";
            Sound sound = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                if (line.StartsWith("["))
                {
                    string[] head = line.Trim('[', ']').Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    section = head[0].ToLowerInvariant();
                    if (section == "logger")
                    {
                        unit = new Unit { SerialText = head[1].ToUpperInvariant(), Serial = Convert.ToInt32(head[1], 16), Product = "0x101" };
                        data.Loggers.Add(unit);
                    }
                    else if (section == "record")
                    {
                        unit.Records.Add(unit == data.Device ? new List<string>() : new List<string> { "REC LOGGER ID: " + unit.SerialText });
                    }
                    else if (section == "sound")
                    {
                        unit.Sounds.Add(sound = new Sound { Id = unit.Serial, Time = unit.Now });
                    }
                    continue;
                }
                if (section == "record")
                {
                    // A logger's records carry its id, given by the section.
                    if (unit == data.Device || !line.StartsWith("REC LOGGER ID", StringComparison.OrdinalIgnoreCase)) unit.Records.Last().Add(line);
                    continue;
                }
                int eq = line.IndexOf('=');
                string key = line.Substring(0, eq).Trim().ToLowerInvariant(), value = line.Substring(eq + 1).Trim();
                if (section == "config")
                {
                    data.Config[key.ToUpperInvariant()] = value;
                }
                else if (section == "sound")
                {
                    SetSound(sound, key, value);
                }
                else
                {
                    SetUnit(data, unit, key, value);
                }
            }
            return data;
        }

        private static void SetUnit(DataFile data, Unit unit, string key, string value)
        {
            switch (key)
            {
                case "serial": unit.SerialText = value; break;
                case "version": unit.Version = value; break;
                case "product": unit.Product = value; break;
                case "range": unit.InRange = value != "0"; break;
                case "rtc": unit.ClockOffset = value == "now" ? TimeSpan.Zero : ParseTime(value) - DateTime.Now; break;
                case "rtc status": unit.ClockStatus = value[0]; break;
                default: data.Settings[key] = value; break;
            }
        }

        private static void SetSound(Sound sound, string key, string value)
        {
            switch (key)
            {
                case "time": sound.Time = ParseTime(value); break;
                case "id": sound.Id = Convert.ToInt32(value, 16); break;
                case "tone": sound.Tone = int.Parse(value); break;
                case "noise samples": sound.NoiseSamples = int.Parse(value); break;
                case "noise rate": sound.NoiseRate = int.Parse(value); break;
                case "noise bits": sound.NoiseBits = int.Parse(value); break;
                case "radio samples": sound.RadioSamples = int.Parse(value); break;
                case "radio rate": sound.RadioRate = int.Parse(value); break;
                case "radio bits": sound.RadioBits = int.Parse(value); break;
                default: throw new InvalidDataException("unknown sound key " + key);
            }
        }
    }
}
