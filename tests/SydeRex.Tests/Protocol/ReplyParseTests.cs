/*
 * Passes reply dictionaries of key to text to each command's Parse and checks the typed values it
 * exposes. These cover the clock and who set it, device version, loggers in range, directory
 * entries, recording metadata, log and deployment records, and errors at field level. Reply builds
 * the dictionaries from alternating keys and values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valmebex.Phocus.PhocusCore.Commands;
using Valmebex.Phocus.PhocusCore.Commands.Audio;
using Valmebex.Phocus.PhocusCore.Commands.Configuration;
using Valmebex.Phocus.PhocusCore.Data;
using Valmebex.Phocus.PhocusCore.Fields;
using Xunit;

namespace SydeRex.Tests.Protocol
{
    public class ReplyParseTests
    {
        /// <summary>
        /// Takes keys and values in turn; an odd count throws IndexOutOfRangeException, and a
        /// repeated key throws from Dictionary.Add.
        /// </summary>
        static Dictionary<string, string> Reply(params string[] keysAndValues)
        {
            var reply = new Dictionary<string, string>();
            for (int i = 0; i < keysAndValues.Length; i += 2) reply.Add(keysAndValues[i], keysAndValues[i + 1]);
            return reply;
        }

        [Fact]
        public void RtcReplyGivesClockAndWhoSetIt()
        {
            var rtc = new RTC("/");
            // The date reads day/month/two-digit year, so 24/04/13 is 24 April 2013. The trailing
            // G yields GPSSet and no update, S below yields SetByHost and an update, and a reply
            // with no letter fails to parse.
            Assert.True(rtc.Parse(Reply("RTC", "24/04/13 11:24:16 G"), true));
            Assert.Equal(new DateTime(2013, 4, 24, 11, 24, 16), rtc.DeviceDateTime.Value);
            Assert.Equal(RTC.RTCStatusEnum.GPSSet, rtc.Status);
            Assert.False(rtc.UpdateRequired);

            Assert.True(rtc.Parse(Reply("RTC", "01/02/25 00:00:00 S"), true));
            Assert.Equal(RTC.RTCStatusEnum.SetByHost, rtc.Status);
            Assert.True(rtc.UpdateRequired);
            Assert.False(new RTC("/").Parse(Reply("RTC", "24/04/13 11:24:16"), true));
        }

        [Fact]
        public void IdentityAndFindRepliesGiveVersionAndLoggersInRange()
        {
            var li = new LI("/");
            // 0.0 before any reply is parsed.
            Assert.Equal(new Version(0, 0), li.DeviceVersion);
            li.Parse(Reply("SERIAL", "00123", "VERSION", "1.60"), true);
            Assert.Equal(new Version(1, 60), li.DeviceVersion);
            // Version compares minor numbers as integers, so 1.60 is above 1.5 because 60 > 5.
            Assert.True(li.DeviceVersion > new Version(1, 5));

            var find = new Find();
            // Logger ids are hex: "123" becomes 0x123, not decimal 123.
            find.Parse(Reply("LOGGER 1", "1A2B3C", "LOGGER 2", "123", "LOGGERS", "2"), true);
            Assert.Equal(new[] { 0x1A2B3C, 0x123 }, find.LoggersInRange);

            var recdl = new RecDL();
            recdl.Parse(Reply("REPORT", "12 records"), true);
            Assert.Equal("12 records", recdl.Report);
        }

        [Fact]
        public void DirectoryListsFilesWithHexLoggerIdsAndFreeSpace()
        {
            var dir = new FSDir("/");
            // Each entry is keyed by its index and holds a size, a tab, then text with the hex
            // logger id and a day/month/year time; "5000 pages" gives Free 5000.
            Assert.True(dir.Parse(Reply(
                "0", "1234\tAudio recording (1A2B3C, 18/12/25 14:05:09)",
                "1", "99\tAudio recording (123, 01/01/26 00:00:00)",
                "FREE", "5000 pages"), true));

            Assert.Equal(2, dir.IndexList.Count);
            Assert.Equal(new[] { 0x1A2B3C, 0x123 }, dir.IndexList.Select(f => f.Id.Value));
            // Id turns back into uppercase hex text.
            Assert.Equal("1A2B3C", dir.IndexList[0].Id.ToString());
            Assert.Equal(1234, dir.IndexList[0].Size.Value);
            Assert.Equal(new DateTime(2025, 12, 18, 14, 5, 9), dir.IndexList[0].RecTime.Value);
            Assert.Equal(1, dir.IndexList[1].Index.Value);
            Assert.Equal(5000, dir.Free.Value);
        }

        [Fact]
        public void RecordingMetaGivesSampleCountsAndDefaultsRatesAndBits()
        {
            var meta = new CorMeta("/");
            Assert.True(meta.Parse(Reply("NOISE SAMPLES", "4", "RADIO SAMPLES", "2", "NOISE RATE", "8000",
                "NOISE BITS", "16", "RADIO RATE", "4000", "RADIO BITS", "8"), true));
            Assert.Equal(new[] { 4, 8000, 16, 2, 4000, 8 },
                new[] { meta.NoiseSamples, meta.NoiseRate, meta.NoiseDepth, meta.RadioSamples, meta.RadioRate, meta.RadioDepth });

            // With rate and bits keys missing, both streams fall back to rate 5000 and 12 bits;
            // dropping RADIO SAMPLES as well makes Parse fail.
            Assert.True(meta.Parse(Reply("NOISE SAMPLES", "4", "RADIO SAMPLES", "2", "NOISE RATE", "8000"), true));
            Assert.Equal(new[] { 5000, 12, 5000, 12 }, new[] { meta.NoiseRate, meta.NoiseDepth, meta.RadioRate, meta.RadioDepth });
            Assert.False(meta.Parse(Reply("NOISE SAMPLES", "4"), true));
        }

        [Fact]
        public void RecordOfALogEpochGivesEpochValuesLocationAndBins()
        {
            var reply = Reply("REC LOGGER ID", "1A2B3C", "REC CONTENT", "Log", "REC TIMESTAMP", "18/12/25 14:05:09",
                "EPOCH TIME", "18/12/25 02:30:00", "LOG ID", "1F", "TYPE", "1", "OUTLIER THRESH", "17",
                "TH", "19,18,17", "CNT", "75,60,40", "LENGTH", "900", "CNV", "12", "LCF", "3", "RESULT", "0",
                "BATTERY", "36", "DISCHARGED", "120,80", "TEMPERATURE", "21", "CONFIG GUID", "7B",
                "GPS", "5130.0000,0007.5000,1", "TIMESTAMP", "18/12/25 02:45:00");
            // The first six bin groups hold 15 values each and the last holds 10, 6 × 15 + 10 =
            // 100 values, numbered 0 to 99 in order.
            string[] bins = { "00-14", "15-29", "30-44", "45-59", "60-74", "75-89", "90-99" };
            for (int b = 0; b < bins.Length; b++)
                reply.Add("BINS " + bins[b], string.Join(",", Enumerable.Range(b * 15, b == 6 ? 10 : 15)));

            var read = new RecRead();
            Assert.True(read.Parse(reply, true));
            var logger = read.LoggerData;
            Assert.Equal(0x1A2B3C, logger.Serial);
            Assert.Equal(RecContent.Log, logger.RecType);
            // Epochs are keyed by EPOCH TIME.
            var epoch = logger.Epochs[new DateTime(2025, 12, 18, 2, 30, 0)];
            Assert.Equal(EpochLogType.Logging, epoch.Type);
            // TH and CNT list their values for 4, 3, 2 in that order. LOG ID 1F and CONFIG GUID 7B
            // are hex, and DISCHARGED's first value 120 becomes CoulombCount while its second, 80,
            // becomes BatteryRemain.
            Assert.Equal(new[] { 0x1F, 17, 19, 18, 17, 75, 60, 40, 12, 3, 120 },
                new[] { epoch.LogId, epoch.OutlierThresh, epoch.TH4, epoch.TH3, epoch.TH2, epoch.CNT4, epoch.CNT3, epoch.CNT2, epoch.CNV, epoch.LCF, epoch.CoulombCount });
            Assert.Equal(900, epoch.Duration);
            Assert.Equal(0x7B, epoch.ConfigGuid);
            Assert.Equal(80f, epoch.BatteryRemain);
            // GPS is degrees and minutes: 5130.0000 is 51° 30′ = 51.5, and 0007.5000 is 7.5′ =
            // 0.125; both are compared to 3 places.
            Assert.Equal(51.5, epoch.Location.Latitude, 3);
            Assert.Equal(0.125, epoch.Location.Longitude, 3);
            // The histogram is keyed by TIMESTAMP (02:45), not EPOCH TIME, and the seven bin
            // groups join into one run of 0 to 99.
            Assert.Equal(Enumerable.Range(0, 100), epoch.Histograms[new DateTime(2025, 12, 18, 2, 45, 0)]);
        }

        [Fact]
        public void RecordOfADeploymentGivesLocationBatteryAndTemperature()
        {
            var read = new RecRead();
            // "Deployment" maps to RecContent.SymphonieRecord. REC LOCATION −3345.0000 is −(33°
            // 45′) = −33.75, and 15112.0000 is 151° 12′ = 151.2.
            Assert.True(read.Parse(Reply("REC LOGGER ID", "ABC", "REC CONTENT", "Deployment", "TIMESTAMP", "18/12/25 14:05:09",
                "REC LOCATION", "-3345.0000,15112.0000,1", "BATTERY", "36", "DISCHARGED", "120,80", "TEMPERATURE", "21"), true));
            var logger = read.LoggerData;
            Assert.Equal(0xABC, logger.Serial);
            Assert.Equal(RecContent.SymphonieRecord, logger.RecType);
            Assert.Equal(new DateTime(2025, 12, 18, 14, 5, 9), logger.RecTimestamp);
            Assert.Equal(-33.75, logger.Location.Latitude, 3);
            Assert.Equal(151.2, logger.Location.Longitude, 3);
            // BATTERY gives the voltage, DISCHARGED's second value the remaining battery, and
            // TEMPERATURE the temperature.
            Assert.Equal(new[] { 36f, 80f, 21f }, new[] { logger.BatteryVoltage, logger.BatteryRemain, logger.Temperature });
            // A deployment record carries no epochs.
            Assert.Empty(logger.Epochs);
        }

        [Fact]
        public void ReplyValuesGoToFieldsInOrderAndAWrongOneThrows()
        {
            var target = new Target();
            Assert.True(target.Parse(Reply("TARGET", "1A2B3C"), true));
            Assert.Equal(0x1A2B3C, target.Serial.Value);
            // FieldIndex is the position of the field whose text failed, here the first.
            var ex = Assert.Throws<InvalidFormatException>(() => target.Parse(Reply("TARGET", "NOT HEX"), true));
            Assert.Equal(0, ex.FieldIndex);

            // COMMSCONFIG's reply is text read by key, not parsed into its number fields.
            var comms = new CommsConfig("/");
            Assert.True(comms.Parse(Reply("AUTO DOWNLOAD THRESH", "3 (on)", "COMMISSIONING DELAY", "5 days"), true));
            // Parse returns true although neither key fills a number field, so lcd_language keeps
            // 0.
            Assert.Equal(0, comms.lcd_language.Value);

            // CFG flags 3 are the RTC temperature and drive-by flags, not the report flag
            var cfg = new ConfigCommand("/");
            Assert.True(cfg.Parse(Reply("SERIAL", "1A2B3C", "FLAGS", "3"), true));
            // Fields[1] is the flags field that FLAGS fills.
            Assert.False(((FieldEnum<ConfigCommand.ConfigFlagEnum>)cfg.Fields[1]).Value.HasFlag(ConfigCommand.ConfigFlagEnum.REPORT));
        }
    }
}
