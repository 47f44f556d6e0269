/*
 * Drives the readback screen and its BatchContext against devices that DeviceSide sets up from the
 * named files. The screen is opened either through the shell's main menu or through
 * ReadbackCommsViewModel.GetPage, and loggers are seeded straight into the database. The tests
 * check what the screen lists, the upgrade toast for an old device, a scan across two devices, and
 * creating and editing batches. The private static Page field is cleared before and after each
 * test so no screen is carried between tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using SydeRex.Tests.Program.Support;
using Valmebex.SydeRex.Application;
using Valmebex.SydeRex.Application.ViewModels;
using Valmebex.SydeRex.SydeRexDatabase;
using Xunit;

namespace SydeRex.Tests.Program.Jobs
{
    // The readback screen opens, scanning for loggers, and batches.
    [Collection("DataFolder")]
    public class BatchJobTests : IDisposable
    {
        const long A = 0x102345, B = 0x102346, C = 0x102347, D = 0x3A4001; // D: in range of a second device only
        /// <summary>
        /// Private static field reached by reflection; clearing it means the next GetPage or menu
        /// navigation has no screen left from an earlier test.
        /// </summary>
        static readonly FieldInfo s_Page = typeof(ReadbackCommsViewModel).GetField("Page", BindingFlags.NonPublic | BindingFlags.Static);


        // Each test starts as the program does, before the readback screen was ever made.
        public BatchJobTests() { s_Page.SetValue(null, null); }
        public void Dispose() { s_Page.SetValue(null, null); GC.Collect(); }   // so that no screen of this test reads back a later device

        static void Seed(string batch, params long[] serials)
        {
            using (var context = DbAdapter.GetNewAdapter())
            {
                var loggers = serials.Select(s => context.Loggers.Add(new Logger { serial = s })).ToList();
                // When a batch name is given, only the first serial listed goes into it, so
                // Seed("North", B, A) puts B alone in North.
                if (batch != null) context.BatchDetails.Add(new BatchDetail { description = batch, Loggers = loggers.Take(1).ToList() });
                context.SaveChanges();
            }
        }

        static long[] Serials(IEnumerable<LoggerViewModel> loggers) => loggers.Select(l => l.Serial).ToArray();

        // Opens the readback screen from the main menu and gives it with the toasts the shell shows.
        static ReadbackCommsViewModel OpenFromMenu(List<string> toasts)
        {
            var shell = new ShellHost().Shell;
            // Toasts are read from the shell's Toast property each time it changes.
            shell.PropertyChanged += (s, e) => { if (e.PropertyName == "Toast") lock (toasts) toasts.Add(shell.Toast.DisplayName); };
            // Navigation finishes later, so the page is waited for rather than read at once.
            shell.MainMenu.CommsDevice.Execute(null);
            DeviceSide.Wait(() => shell.CurrentPage is ReadbackCommsViewModel, "the readback screen");
            return (ReadbackCommsViewModel)shell.CurrentPage;
        }

        [DatabaseFact]
        public void ReadbackScreenShowsTheDeviceAndTheBatchesAndLoggersOfTheDatabase()
        {
            using (new DeviceSide("device.txt"))
            {
                Seed("North", B, A);
                var page = OpenFromMenu(new List<string>());
                Assert.True(page.ConnectedDevice);
                // Entries with batch_id of zero or below are the screen's own placeholders, not
                // stored batches.
                Assert.Equal(new[] { "North" }, page.BatchContext.BatchCollection.Where(b => b.batch_id > 0).Select(b => b.description));
                // Loggers were seeded B then A but are listed in serial order.
                Assert.Equal(new[] { A, B }, Serials(page.BatchContext.FoundLoggerCollection));
            }
        }

        [DatabaseFact]
        public void AnOldDeviceGetsTheUpgradeToast()
        {
            using (new DeviceSide("batches-old.txt"))
            {
                var toasts = new List<string>();
                var page = OpenFromMenu(toasts);
                // A device from batches-old.txt is not counted as connected; its toast arrives
                // later and is polled for.
                Assert.False(page.ConnectedDevice);
                DeviceSide.Wait(() => { lock (toasts) return toasts.Any(t => t.Contains("upgrade")); }, "the upgrade toast");
            }
        }

        [DatabaseFact]
        public void ScanListsTheLoggersInRangeOfEachDeviceAndAddsTheUnknownOnesToTheDatabase()
        {
            using (new DeviceSide("device.txt", "scan-second.txt"))
            {
                Seed(null, C, A);
                var batches = ReadbackCommsViewModel.GetPage(new SynchronizationContext()).BatchContext;
                bool done = false;
                // DoTheToast passes a busy flag; false marks the end of the scan.
                batches.DoTheToast += (s, busy) => done = !busy;
                batches.ScanForLoggersCommand.Command.Execute(null);
                DeviceSide.Wait(() => done, "the scan");
                // The database held only A and C; B and D came from the scan, D through the second
                // device only, and all four were listed and saved.
                Assert.Equal(new[] { A, B, C, D }, Serials(batches.FoundLoggerCollection));
                using (var context = DbAdapter.GetNewAdapter())
                    Assert.Equal(new[] { A, B, C, D }, context.Loggers.Select(l => l.serial).OrderBy(s => s).ToArray());
            }
        }

        [DatabaseFact]
        public void BatchesAreCreatedFilledSavedAndShownAgainWhenReselected()
        {
            using (new DeviceSide())
            {
                Seed(null, A, B, C);
                var batches = ReadbackCommsViewModel.GetPage(new SynchronizationContext()).BatchContext;
                Action<string, long[]> create = (name, serials) =>
                {
                    // The entry with batch_id -1 is the slot for a new batch; it is named, the
                    // chosen loggers are ticked, and adding them creates the batch.
                    batches.SelectedBatch = batches.BatchCollection.Single(b => b.batch_id == -1);
                    batches.SelectedBatch.description = name;
                    foreach (var l in batches.FoundLoggerCollection.Where(l => serials.Contains(l.Serial))) l.IsSelected = true;
                    batches.AddToBatchCommand.Command.Execute(null);
                };
                create("North", new[] { A, B });
                Assert.True(batches.IsBatchSelected);
                Assert.Equal(new[] { A, B }, Serials(batches.SelectedBatchLoggers));
                // B ends up in both batches.
                create("South", new[] { B, C });

                Func<string, BatchDetail> select = name => batches.SelectedBatch = batches.BatchCollection.Single(b => b.description == name);
                batches.SelectedBatch = batches.BatchCollection.First();   // "select batch" is no batch: nothing to edit or show
                Assert.False(batches.IsBatchSelected);
                Assert.Empty(batches.SelectedBatchLoggers);
                batches.SaveBatchCommand.Command.Execute(null);   // and saving it makes no batch
                select("North");
                batches.SelectedBatchLoggers.Single(l => l.Serial == A).IsSelected = true;
                // Removes A from North, leaving B.
                batches.RemoveFromBatch.Command.Execute(null);

                // BatchContext is fetched again and batches reselected, so the listed members must
                // come from what was saved: North lost A, South kept B and C.
                batches = ReadbackCommsViewModel.GetPage(new SynchronizationContext()).BatchContext;
                Assert.Equal(new[] { "North", "South" }, batches.BatchCollection.Where(b => b.batch_id > 0).Select(b => b.description));
                select("South");
                Assert.Equal(new[] { B, C }, Serials(batches.SelectedBatchLoggers));
                select("North");
                Assert.Equal(new[] { B }, Serials(batches.SelectedBatchLoggers));
            }
        }
    }
}
