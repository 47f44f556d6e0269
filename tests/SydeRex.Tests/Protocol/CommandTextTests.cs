/*
 * Builds protocol commands, some with values set, and compares ToString for each CommandFormat
 * with exact text. CommandWithSymbolOnly gives only prefix and symbol, Serial and Binary write the
 * values, and ChangesOnly leaves unchanged slots empty. The second test covers what Mode sends
 * before and after a parsed reply is accepted.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Valmebex.Phocus.PhocusCore.Commands;
using Valmebex.Phocus.PhocusCore.Commands.Configuration;
using Xunit;
using F = Valmebex.Phocus.PhocusCore.Commands.PhocusCommand.CommandFormat;

namespace SydeRex.Tests.Protocol
{
    public class CommandTextTests
    {
        [Fact]
        public void QuerySendsTheSymbolOnlyAndSendWritesTheValues()
        {
            var rtc = new RTC("/");
            // Serial writes the date as day, month, two-digit year, then two-digit hour, minute
            // and second: 2025-12-18 14:05:09 becomes 18,12,25,14,05,09.
            var setRtc = new RTC("/") { DeviceDateTime = { Value = new DateTime(2025, 12, 18, 14, 5, 9) } };
            // The three values set here fill the last three slots (17,1,900); the first six are
            // what the command holds without being set.
            var epoch = new ConfigEpoch("/") { EpochLength = { Value = 900 }, MaxEpochPerDay = { Value = 1 }, OutlierThreshold = { Value = 17 } };
            var schedule = new ConfigSchedule("/");
            schedule.Epoch1Hours.Value = 2; schedule.Epoch1Minutes.Value = 30;
            schedule.Epoch2Hours.Value = 3; schedule.Epoch2Minutes.Value = 30;
            schedule.Epoch3Hours.Value = 4; schedule.Epoch3Minutes.Value = 30;
            // With only epoch 1 set, Binary writes −1 for each unset hour and minute and ends in
            // 0, while ChangesOnly leaves all those slots empty.
            var firstOnly = new ConfigSchedule("/") { Epoch1Hours = { Value = 2 }, Epoch1Minutes = { Value = 30 } };
            var comms = new CommsConfig(new Version(1, 60), "/");
            comms.timezone_hrs.Value = 1; comms.auto_readback.Value = 3; comms.commissioning.Value = 5; comms.gps_lock.Value = true;
            var oldComms = new CommsConfig(new Version(1, 60), "/") { auto_readback = { Value = 3 } };
            // Removing index 8 twice drops two consecutive fields, so this command writes eight
            // values where comms writes ten.
            oldComms.Fields.RemoveAt(8);
            oldComms.Fields.RemoveAt(8);
            // Serial writes only the index, /SCRIPTLOAD=1; the script text goes into
            // BufferContainer, checked at the end as ASCII.
            var script = new ScriptLoad(1, "AT+CREG?\r", "/");
            var sms = new CFGSMS("/");
            sms.Fields[0].Parse("+447700900123");
            sms.Fields[1].Parse("07700900124");
            // CFGCCP is looked up by name in CFGSMS's namespace and constructed by reflection with
            // the "/" prefix.
            var ccp = (PhocusCommand)Activator.CreateInstance(typeof(CFGSMS).Assembly.GetType(typeof(CFGSMS).Namespace + ".CFGCCP"), "/");

            // Each case holds a command, a format and the exact text expected.
            var cases = new List<Tuple<PhocusCommand, F, string>>
            {
                Tuple.Create<PhocusCommand, F, string>(rtc, F.CommandWithSymbolOnly, "/RTC"),
                Tuple.Create<PhocusCommand, F, string>(setRtc, F.Serial, "/RTC=18,12,25,14,05,09"),
                Tuple.Create<PhocusCommand, F, string>(new RTC(RTC.RTCEnum.Set, ""), F.Serial, "RTC=1"),
                Tuple.Create<PhocusCommand, F, string>(new Target(0x1A2B3C), F.Serial, "/TARGET=1A2B3C"),
                Tuple.Create<PhocusCommand, F, string>(new Target(0x1A2B3C), F.CommandWithSymbolOnly, "/TARGET"),
                Tuple.Create<PhocusCommand, F, string>(epoch, F.Serial, "/CFGEPOCH=19,18,17,75,60,40,17,1,900"),
                Tuple.Create<PhocusCommand, F, string>(epoch, F.CommandWithSymbolOnly, "/CFGEPOCH"),
                Tuple.Create<PhocusCommand, F, string>(schedule, F.Binary, "/CFGSCH=2,30,3,30,4,30,0"),
                Tuple.Create<PhocusCommand, F, string>(firstOnly, F.Binary, "/CFGSCH=2,30,-1,-1,-1,-1,0"),
                Tuple.Create<PhocusCommand, F, string>(firstOnly, F.ChangesOnly, "/CFGSCH=2,30,,,,,"),
                Tuple.Create<PhocusCommand, F, string>(schedule, F.CommandWithSymbolOnly, "/CFGSCH"),
                Tuple.Create<PhocusCommand, F, string>(comms, F.Serial, "/COMMSCONFIG=0,,1,0,,0,3,5,0,1"),
                Tuple.Create<PhocusCommand, F, string>(oldComms, F.Serial, "/COMMSCONFIG=0,,0,0,,0,3,0"),
                Tuple.Create<PhocusCommand, F, string>(comms, F.CommandWithSymbolOnly, "/COMMSCONFIG"),
                Tuple.Create<PhocusCommand, F, string>(new Mode(), F.CommandWithSymbolOnly, "/MODE"),
                Tuple.Create<PhocusCommand, F, string>(new Mode(ModeEnum.Wired), F.Serial, "/MODE=2"),
                Tuple.Create<PhocusCommand, F, string>(script, F.Serial, "/SCRIPTLOAD=1"),
                Tuple.Create<PhocusCommand, F, string>(script, F.CommandWithSymbolOnly, "/SCRIPTLOAD"),
                Tuple.Create<PhocusCommand, F, string>(new Script("AT+CSQ", ""), F.Serial, "AT+CSQ"),
                Tuple.Create<PhocusCommand, F, string>(new Script(), F.Serial, "SCRIPTLOAD"),
                Tuple.Create<PhocusCommand, F, string>(sms, F.Serial, "/CFGSMS=+447700900123,07700900124,0,0,0"),
                Tuple.Create<PhocusCommand, F, string>(ccp, F.CommandWithSymbolOnly, "/CFGCCP"),
                Tuple.Create<PhocusCommand, F, string>(new CHG(0), F.Serial, "/CHG=0"),
                Tuple.Create<PhocusCommand, F, string>(new AutoWake(false), F.Serial, "/AUTOWAKE=0"),
                Tuple.Create<PhocusCommand, F, string>(new LI(""), F.Serial, "LI"),
                Tuple.Create<PhocusCommand, F, string>(new RecClear(), F.Serial, "/RECC"),
                Tuple.Create<PhocusCommand, F, string>(new RecDL(), F.CommandWithSymbolOnly, "/RECDL"),
                Tuple.Create<PhocusCommand, F, string>(new Find(), F.CommandWithSymbolOnly, "/FIND"),
            };
            foreach (var c in cases)
            {
                // The first case whose text differs stops the test.
                Assert.Equal(c.Item3, c.Item1.ToString(c.Item2));
            }
            Assert.Equal("AT+CREG?\r", Encoding.ASCII.GetString(script.BufferContainer));
        }

        [Fact]
        public void QueriedModeIsResentWithItsValueAndAnUnqueriedOneWithTheDefault()
        {
            var mode = new Mode();
            // A Mode that has not been queried sends 3.
            Assert.Equal("/MODE=3", mode.ToString(F.Serial));

            // The MODE value 1 maps to ModeEnum.Radio.
            Assert.True(mode.Parse(new Dictionary<string, string> { { "MODE", "1" } }, true));
            // After AcceptChanges the value counts as unchanged, so ChangesOnly writes an empty
            // value while Serial still writes 1.
            mode.AcceptChanges();
            Assert.Equal(ModeEnum.Radio, mode.DeviceMode.Value);
            Assert.Equal("/MODE=1", mode.ToString(F.Serial));
            Assert.Equal("/MODE=", mode.ToString(F.ChangesOnly));
        }
    }
}
