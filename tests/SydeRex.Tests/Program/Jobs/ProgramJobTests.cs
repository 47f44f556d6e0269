/*
 * Programs the comms device from a filled ProgramCommsViewModel and reads each setting back with
 * the program's own Phocus query commands. It then loads that configuration into a new editor
 * under other cultures, and programs loggers over radio and a HyQ configuration. Editor rebuilds
 * the same editor state each time, Program runs its command and waits for the status, and Query
 * asks the first connected device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SydeRex.Tests.Program.Support;
using SydeRex.Tests.Support;
using Valmebex.Phocus.PhocusCore.Commands;
using Valmebex.Phocus.PhocusCore.Commands.Configuration;
using Valmebex.SydeRex.Application;
using Valmebex.SydeRex.Application.ViewModels;
using Valmebex.SydeRex.Foundation;
using Valmebex.Data;
using Xunit;
using Res = Valmebex.SydeRex.Properties.Resources;

namespace SydeRex.Tests.Program.Jobs
{
    // Program the comms device, load its configuration back, program loggers and a HyQ device.
    [Collection("DataFolder")]
    public class ProgramJobTests
    {
        /// <summary>
        /// Today at 05:45, so the three epochs fall at 05:45, 06:45 and 07:45; the first
        /// transmission is ten days ahead.
        /// </summary>
        static readonly DateTime Epoch1 = DateTime.Today.AddHours(5).AddMinutes(45), FirstTx = DateTime.Today.AddDays(10);

        // The editor as the user leaves it: three epochs from 05:45 and the modem settings. The port is typed: Mono's
        // settings provider saves settings never read as empty, so ModemPort may be "" once anything saved the settings.
        static ProgramCommsViewModel Editor()
        {
            var vm = new ProgramCommsViewModel(new SynchronizationContext());
            vm.Epoch1StartDate = Epoch1;
            var m = vm.ModemVM;
            m.HostNumber = "07700900123"; m.AlarmNumber = "07700900456"; m.CommissionNumber = "01632960001";
            m.Frequency = 98.5; m.ModemRetryCount = 4; m.ModemRetryDelay = 15; m.ModemEveryChecked = false; m.ReportPeriod = 14;
            m.CommissionDelay = 3; m.FirstTransmission = FirstTx; m.Port = "8080";
            return vm;
        }

        static void Program(ProgramViewModel vm)
        {
            vm.ProgramCommand.Command.Execute(null);
            // Waits up to 300 seconds for the status, then demands success.
            DeviceSide.Wait(() => vm.DisplayCommsStatus, "programming to end", 300000);
            Assert.True(vm.CommsProgramSuccess, vm.ProgramStatusMessage);
            // The status must be exactly one line: label, " - ", success text and a newline.
            Assert.Equal(Res.sCommsDevice_Label + " - " + Res.sConfigProgrammingSuccess + Environment.NewLine, vm.ProgramStatusMessage);
        }

        // What the stand-in holds, asked with the program's own query of the command.
        static Dictionary<string, string> Query(PhocusCommand command)
        {
            // Fails with the command and the device's result line if the query does not succeed.
            var r = Device.Manager.ConnectedDevices.First().QueryCommand(command);
            Assert.True(r.Success, command + " " + r.result_line);
            return r.ResultData;
        }

        /// <summary>
        /// Returns the values in the order of the keys; a missing key throws and fails the test.
        /// </summary>
        static string[] Values(Dictionary<string, string> d, params string[] keys) => keys.Select(k => d[k]).ToArray();

        [DatabaseFact]
        public void ProgramCommsDeviceWithScheduleModemAndScripts()
        {
            // With no device file there is nothing to program, so PreNavigate returns false; with
            // program.txt it returns true.
            using (new DeviceSide())
                Assert.False(new ProgramCommsViewModel(null).PreNavigate());
            using (new DeviceSide("program.txt"))
            {
                var vm = Editor();
                Assert.True(vm.PreNavigate());
                Program(vm);
                // Three epochs one hour apart, each at minute 45.
                Assert.Equal(new[] { "5", "45", "6", "45", "7", "45" }, Values(Query(new ConfigSchedule("/")),
                    "EPOCH 1 HOURS", "EPOCH 1 MINUTES", "EPOCH 2 HOURS", "EPOCH 2 MINUTES", "EPOCH 3 HOURS", "EPOCH 3 MINUTES"));
                Assert.Equal("M05H45", Query(new CFGMisc("/"))["NAME"]);
                // 98.5 is held as "985".
                Assert.Equal("985", Query(new CFGCor("/"))["FM FREQ"]);
                Assert.Equal("3", Query(new CommsConfig("/"))["COMMISSIONING DELAY"]);
                // The expected date uses literal slashes, so the current culture cannot change it.
                Assert.Equal(new[] { "07700900123", "07700900456", "01632960001", FirstTx.ToString("dd'/'MM'/'yy"), "HTTP" },
                    Values(Query(new CFGMDM("/")), "HOST NUMBER", "ALARM NUMBER", "COMM NUMBER", "TX START DATE", "TX FLAGS"));
                Assert.Equal(new[] { "M", "14" }, Values(Query(new CFGMDMSCH("/")), "REPORT TYPE", "PERIOD"));
                Assert.Equal(new[] { "4", "15" }, Values(Query(new CFGMDMRetry("/")), "RETRIES", "DELAY MINS"));
                Assert.Equal("8080", Query(new CFGHTTP("/"))["HTTP PORT"]);
                var rtc = new RTC("/");
                Query(rtc);
                // Programming set the device clock: within two minutes before and one minute after
                // now.
                Assert.InRange(rtc.DeviceDateTime.Value, DateTime.Now.AddMinutes(-2), DateTime.Now.AddMinutes(1));
                var scripts = Query(new ScriptLoad("/"));
                // Scripts come back with carriage returns turned into spaces and trimmed, so the
                // resources are normalized the same way.
                Assert.Equal(new[] { Res.Pre_reg, Res.Post_reg, Res.Shutdown }.Select(s => s.Replace('\r', ' ').Trim()),
                    Values(scripts, "SCRIPT 1", "SCRIPT 2", "SCRIPT 3"));
            }
        }

        // Loaded under cultures whose dates are not `dd/MM/yy` with `/` (Mono takes `/` for any separator; the Thai
        // calendar counts other years).
        [DatabaseFact]
        public void LoadConfigurationBackIntoTheEditor()
        {
            using (new DeviceSide("program.txt"))
            {
                // The device is programmed first so that there is a configuration to load.
                Program(Editor());
                var vm = new ProgramCommsViewModel(new SynchronizationContext());
                foreach (var name in new[] { "de-DE", "th-TH" })
                {
                    Culture.Run(name, () =>
                    {
                        vm.LoadCommand.Command.Execute(null);
                        Assert.False(vm.DisplayReadBackError, name);
                        // The first transmission date must read back exactly under each culture.
                        Assert.Equal(FirstTx, Device.ReadDeviceConfig().BroadcastConfiguration.first_transmission);
                    });
                }
                Assert.Equal("M05H45", vm.ConfigName);
                Assert.Equal(new[] { Epoch1, Epoch1.AddHours(1), Epoch1.AddHours(2) }, new[] { vm.Epoch1StartDate, vm.Epoch2StartDate, vm.Epoch3StartDate });
                // Editor sets no thresholds; these are the values read back from the device.
                Assert.Equal(new[] { 17, 18, 19 }, new[] { vm.Epoch1Threshold, vm.Epoch2Threshold, vm.Epoch3Threshold });
                var m = vm.ModemVM;
                // Frequency comes back as 98.5 and the modem as enabled.
                Assert.Equal(new object[] { "07700900123", "01632960001", 98.5, 3, true },
                    new object[] { m.HostNumber, m.CommissionNumber, m.Frequency, m.CommissionDelay, m.ModemEnabled });
            }
        }

        // The comms device programmed, then its HyQ part, then the loggers in range take its clock and configuration;
        // one logger out of range is reported.
        [DatabaseFact]
        public void ProgramLoggersOverRadioAndConfigureHyQ()
        {
            using (new DeviceSide("program.txt"))
            {
                Program(Editor());
                var vm = Editor();
                vm.ModemVM.DomainName = "hyq.example.org";
                vm.ModemVM.Path = "/noise";
                var r = new RoutineResult();
                // SaveConfig builds the configuration that ConfigureHyQ sends; it must succeed
                // without messages, and the port typed in Editor is reused.
                Assert.True(Device.ConfigureHyQ(vm.SaveConfig(), ref r));
                Assert.False(r.HasMessages);
                Assert.Equal(new[] { "hyq.example.org", "/noise", "8080" },
                    Values(Query(new CFGHTTPHYQ("/")), "HTTP DOMAIN", "HTTP PATH", "HTTP PORT"));

                r = new RoutineResult();
                // False because one of the three serials was not reached, and only that serial
                // appears in Messages.
                Assert.False(((IPhocusRoutine)new LocalRoutine()).ProgramLoggers(new List<int> { 0x1A2B3C, 0x1A2B3D, 0x1A2B3E }, ref r));
                Assert.Equal(new[] { "1A2B3E" }, r.Messages.Keys);
                Assert.Equal(new[] { "1", "1", "1" }, new[] { Query(new CHG(0))["CHG"], Query(new AutoWake(false))["AUTOWAKE"], Query(new Mode())["MODE"] });
                foreach (int serial in new[] { 0x1A2B3C, 0x1A2B3D })
                {
                    // Target selects the logger, so the following queries with an empty address go
                    // to it.
                    Device.Manager.ConnectedDevices.First().SendCommand(new Target(serial));
                    // The logger holds the configuration name and the first and third epoch times.
                    Assert.Equal(new[] { "M05H45", "05:45", "07:45" }, Values(Query(new ConfigCommand("")), "NAME", "EPOCH 1", "EPOCH 3"));
                    var rtc = new RTC("");
                    Query(rtc);
                    Assert.InRange(rtc.DeviceDateTime.Value, DateTime.Now.AddMinutes(-2), DateTime.Now.AddMinutes(1));
                }
            }
        }

        // With two comms devices in reach of the same logger, each of them programs it: the second is not skipped.
        [DatabaseFact]
        public void ProgramLoggersThroughEveryDevice()
        {
            using (new DeviceSide("program.txt", "program.txt"))
            {
                foreach (var device in Device.Manager.ConnectedDevices)   // the loggers take their device's clock
                {
                    var clock = new RTC("/");
                    clock.DeviceDateTime.Value = DateTime.Now;
                    // Sent in the serial format so that each device takes the current time.
                    Assert.True(device.SendCommand(clock, PhocusCommand.CommandFormat.Serial).Success);
                }
                var r = new RoutineResult();
                // True: the logger is reached through both devices, and each device's view of its
                // clock is then checked.
                Assert.True(((IPhocusRoutine)new LocalRoutine()).ProgramLoggers(new List<int> { 0x1A2B3C }, ref r));
                foreach (var device in Device.Manager.ConnectedDevices)
                {
                    // Each device in turn targets the logger, and its clock must be current
                    // whichever device is asking.
                    device.SendCommand(new Target(0x1A2B3C));
                    var rtc = new RTC("");
                    Assert.True(device.QueryCommand(rtc).Success);
                    Assert.InRange(rtc.DeviceDateTime.Value, DateTime.Now.AddMinutes(-2), DateTime.Now.AddMinutes(1));
                }
            }
        }
    }
}
