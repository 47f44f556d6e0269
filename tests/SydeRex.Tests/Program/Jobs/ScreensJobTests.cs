/*
 * Checks several screens' view models without their views. It covers drive-by settings built from
 * a configuration row and held to their time and interval rules, the daylight-saving end from the
 * time settings, the lookup and save behind recording comments, dialog commands through a shell
 * host, and help page names. Tests that touch the database run inside a DeviceSide; the two Fact
 * tests use neither.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using SydeRex.Tests.Program.Support;
using Valmebex.SydeRex.Application.HelpViewModels;
using Valmebex.SydeRex.Application.ViewModels;
using Valmebex.SydeRex.SydeRexDatabase;
using Xunit;

namespace SydeRex.Tests.Program.Jobs
{
    [Collection("DataFolder")]
    public class ScreensJobTests
    {
        /// <summary>
        /// Only the time of day of values built from this matters. The date is a fixed base.
        /// </summary>
        static readonly DateTime Day = new DateTime(2000, 1, 1);

        /// <summary>
        /// Joins the day flags in the dictionary's order, which the tests read as Sunday to
        /// Saturday.
        /// </summary>
        static string Days(DriveByViewModel d) => string.Concat(d.DriveByDays.Values);

        [DatabaseFact]
        public void DriveByOfTheDefaultConfigurationAndOfAnOwnScheduleGivesTimesAndDayMask()
        {
            using (new DeviceSide())
            {
                DriveByViewModel off;
                using (var ctx = DbAdapter.GetNewAdapter())
                    off = new DriveByViewModel(ctx.Configurations.Find(0L));
                Assert.False(off.DriveByEnabled);
                Assert.Equal((Day.AddHours(8), Day.AddHours(12), 5), (off.DriveByStartTime, off.DriveByEndTime, off.IntervalSeconds));
                Assert.Equal("0000000", Days(off));
                // Monday is bit 1 and Saturday bit 6, so the mask is 2 + 64 = 66, written as
                // 0b1000010.
                off.SetDay("Monday", 1);
                off.SetDay("Saturday", 1);
                Assert.Equal(0b1000010, off.GetDriveByDays());
                // A configuration whose driveby_id has no row still builds a view model, with the
                // drive-by disabled.
                Assert.False(new DriveByViewModel(new Configuration { driveby_id = 42 }).DriveByEnabled);   // no such drive-by row

                using (var ctx = DbAdapter.GetNewAdapter())
                {
                    var own = new DrivebyConfiguration { enabled = true, start_time = Day.AddHours(9.5), end_time = Day.AddHours(14), interval = 30, days = 0b0000101 };
                    // The drive-by row is added through the configuration's navigation property,
                    // so one SaveChanges stores both rows.
                    ctx.Configurations.Add(new Configuration { guid = 7, name = "Own", duration = 900, max_seconds_histogram = 60, DrivebyConfiguration = own });
                    ctx.SaveChanges();
                }
                DriveByViewModel on;
                using (var ctx = DbAdapter.GetNewAdapter())
                    on = new DriveByViewModel(ctx.Configurations.Find(7L));
                Assert.True(on.DriveByEnabled);
                Assert.Equal((Day.AddHours(9.5), Day.AddHours(14), 30), (on.DriveByStartTime, on.DriveByEndTime, on.IntervalSeconds));
                // Sunday (bit 0) and Tuesday (bit 2), listed Sunday to Saturday.
                Assert.Equal("1010000", Days(on));
                Assert.Equal(0b0000101, on.GetDriveByDays());
            }
        }

        [Fact]
        public void DriveByTimesAndIntervalAreHeldToTheirRules()
        {
            // Start 01-22 h, end 02-23 h, end after start and at most 6 hours on.
            Func<double, double, (TimeSpan, TimeSpan)> window = (start, end) =>
            {
                // The start is set before the end, so the end is held against the start already in
                // place.
                var d = new DriveByViewModel { DriveByStartTime = Day.AddHours(start) };
                d.DriveByEndTime = Day.AddHours(end);
                return (d.DriveByStartTime.TimeOfDay, d.DriveByEndTime.TimeOfDay);
            };
            Func<double, TimeSpan> at = TimeSpan.FromHours;
            // Traced: a start of 23:30 comes back as 22:30 with the 23:45 end kept, and a start of
            // 00:15 becomes 01:15.
            Assert.Equal((at(22.5), at(23.75)), window(23.5, 23.75));
            Assert.Equal((at(1.25), at(3)), window(0.25, 3));
            // With the start at 08:00, an end of 07:00 or 01:00 becomes 09:00, and an end of 16:00
            // is cut to 14:00, six hours on.
            Assert.Equal((at(8), at(9)), window(8, 7));
            Assert.Equal((at(8), at(9)), window(8, 1));
            Assert.Equal((at(8), at(14)), window(8, 16));

            // Moving the start from 10:00 to 03:00 would leave 12 hours up to the 15:00 end, so
            // the end is pulled in to 09:00.
            var moved = new DriveByViewModel { DriveByStartTime = Day.AddHours(10) };
            moved.DriveByEndTime = Day.AddHours(15);
            moved.DriveByStartTime = Day.AddHours(3);
            Assert.Equal((at(3), at(9)), (moved.DriveByStartTime.TimeOfDay, moved.DriveByEndTime.TimeOfDay));

            // Intervals are held to the range 2 to 59 seconds: 0 and 1 give 2, 30 stays 30, and 90
            // gives 59.
            Assert.Equal(new[] { 2, 2, 30, 59 }, new[] { 0, 1, 30, 90 }.Select(s => new DriveByViewModel { IntervalSeconds = s }.IntervalSeconds));
        }

        // In a zone with daylight saving (set as Mono reads it: TZ, its caches cleared) the time settings give the next DST end.
        [DatabaseFact]
        public void TimeSettingsGiveTheDaylightSavingEnd()
        {
            // The old TZ value is kept, and the finally block restores it and clears the caches
            // again, so later tests see the host's zone.
            string tz = Environment.GetEnvironmentVariable("TZ");
            // Clearing TimeZoneInfo's cached data and nulling TimeZone's private static
            // currentTimeZone field makes both read the zone afresh.
            Action reload = () => { TimeZoneInfo.ClearCachedData(); typeof(TimeZone).GetField("currentTimeZone", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null); };
            try
            {
                Environment.SetEnvironmentVariable("TZ", "Europe/Berlin");
                reload();
                using (new DeviceSide())
                {
                    var end = new TimeSettingsViewModel().DSTEndDate;
                    // In this zone daylight saving ends in October, and the date must fall within
                    // the coming year.
                    Assert.Equal(10, end.Month);
                    Assert.InRange(end, DateTime.Now, DateTime.Now.AddYears(1));
                }
            }
            finally { Environment.SetEnvironmentVariable("TZ", tz); reload(); }
        }

        // CommentView (WPF) saves each edit into the comment its CommentViewModel names by logger and time; the view
        // cannot run here, so its lookup and save run on what the view model carries.
        [DatabaseFact]
        public void ACommentOnARecordingIsFoundByLoggerAndTimeAndKept()
        {
            using (new DeviceSide())
            {
                // The same time seeds the comment and the view model, so the lookup below must
                // match it exactly.
                var recorded = new DateTime(2021, 3, 4, 5, 6, 7);
                using (var ctx = DbAdapter.GetNewAdapter())
                {
                    // The logger is saved before the comments that refer to it by serial.
                    ctx.Loggers.Add(new Logger { serial = 1234 });
                    ctx.SaveChanges();
                    ctx.Comments.Add(new Comment { logger_serial = 1234, timestamp = recorded, comment_text = "" });
                    // A second comment, 15 minutes later, must stay untouched by the edits.
                    ctx.Comments.Add(new Comment { logger_serial = 1234, timestamp = recorded.AddMinutes(15), comment_text = "later" });
                    ctx.SaveChanges();
                }
                // CommentViewModel is looked up by name in the assembly that holds
                // DialogViewModel, then built through reflection with the serial and the recording
                // time among its arguments.
                var type = typeof(DialogViewModel).Assembly.GetType("Valmebex.SydeRex.Application.ViewModels.CommentViewModel");
                var vm = Activator.CreateInstance(type, new SynchronizationContext(), "Logger 1234", "", 1234L, recorded, 1);
                Func<string, object> get = name => type.GetProperty(name).GetValue(vm);
                Assert.Equal("Comments", get("LabelText"));
                long serial = (long)get("Serial");
                var date = (DateTime)get("Date");
                // Each edit uses a fresh context and changes the first comment matching the serial
                // and time, so after two saves only the last text remains.
                foreach (var text in new[] { "Leak", "Leak near valve" })
                    using (var ctx = DbAdapter.GetNewAdapter())
                    {
                        ctx.Comments.Where(c => c.logger_serial == serial && c.timestamp == date).First().comment_text = text;
                        ctx.SaveChanges();
                    }
                using (var ctx = DbAdapter.GetNewAdapter())
                    Assert.Equal(new[] { "Leak near valve", "later" }, ctx.Comments.OrderBy(c => c.timestamp).Select(c => c.comment_text).ToArray());
            }
        }

        [DatabaseFact]
        public void ADialogRunsTheChosenCommandAndCloses()
        {
            using (var host = new ShellHost())
            {
                // Cancel runs first, then Accept. Only the OK command's action counts, while
                // RequestClose fires for both, which gives (1, 2).
                int accepted = 0, closed = 0;
                foreach (var choice in new[] { DialogCommandType.Cancel, DialogCommandType.Accept })
                {
                    var dialog = DialogViewModel.ShowDialog("Upload", "Upload and delete?",
                        new[] { DialogCommand.GetOKCommand(() => accepted++), new DialogCommand(DialogCommandType.Cancel) { DisplayName = "Cancel" } });
                    // The wait ends once the shell shows this dialog.
                    DeviceSide.Wait(() => host.Shell.Dialog == dialog, "the dialog");
                    // The close handler is attached before the chosen command runs, so each close
                    // is counted.
                    dialog.RequestClose += (s, e) => closed++;
                    dialog.Commands.Single(c => c.CommandType == choice).Command.Execute(null);
                    // Running either command clears the shell's dialog before Execute returns.
                    Assert.Null(host.Shell.Dialog);
                }
                Assert.Equal((1, 2), (accepted, closed));
            }
        }

        [Fact]
        public void HelpViewModelsAreNamedForTheirScreens()
        {
            // Each help view model's DisplayName is compared in the order listed.
            var help = new HelpViewModel[] { new CNVChartHelpViewModel(), new HistogramHelpViewModel(), new LCFReportHelpViewModel(), new MapHelpViewModel(), new ReadbackHelpViewModel(), new SoundHelpViewModel() };
            Assert.Equal(new[] { "Noise level chart", "Noise histogram", "LCF report", "Viewing the map", "Readback Help", "Listening to the sound" }, help.Select(h => h.DisplayName));
        }
    }
}
