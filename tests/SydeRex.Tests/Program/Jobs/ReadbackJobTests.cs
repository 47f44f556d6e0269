/*
 * Drives the readback page against the comms device that DeviceSide sets up from the named data
 * file, then checks what ends up in the database and the data folder. The helpers build a page
 * with a saved batch, run the readback command and wait for ReadBackFinished, and count rows
 * through a fresh database adapter. The readback does not await its saving tasks, so the checks
 * first wait for the expected row counts before asserting values. The plug-in test reaches the
 * same checks by sending device change messages instead of running the command.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using SydeRex.Tests.Program.Support;
using Valmebex.Phocus.PhocusCore.Commands;
using Valmebex.Phocus.PhocusCore.Commands.Configuration;
using Valmebex.SydeRex.Application;
using Valmebex.SydeRex.Application.ViewModels;
using Valmebex.SydeRex.Properties;
using Valmebex.SydeRex.SydeRexDatabase;
using Xunit;

namespace SydeRex.Tests.Program.Jobs
{
    // Read back from the comms device (Program/Data/readback.txt) by command and on plug-in.
    [Collection("DataFolder")]
    public class ReadbackJobTests
    {
        /// <summary>
        /// A and B are the loggers the device hands over, and the tests that name them expect both
        /// in the database. The failure message names Away as "102300", the same hex form used for
        /// the audio folder names.
        /// </summary>
        const long A = 0x102345, B = 0x102346, Away = 0x102300; // Away: a logger the device cannot reach

        // A batch of the given loggers in the database, selected on a new readback page.
        static ReadbackCommsViewModel PageWithBatch(params long[] serials)
        {
            // The batch is saved before the page is built, so the page's BatchCollection can be
            // searched for it.
            using (var db = DbAdapter.GetNewAdapter())
            {
                var batch = new BatchDetail { description = "Route" };
                foreach (long s in serials) batch.Loggers.Add(new Logger { serial = s });
                db.BatchDetails.Add(batch);
                db.SaveChanges();
            }
            var page = new ReadbackCommsViewModel(new SynchronizationContext());
            // Selecting the batch is what targets its loggers. Single throws if the page lists no
            // "Route" batch, or more than one.
            page.BatchContext.SelectedBatch = page.BatchContext.BatchCollection.Single(b => b.description == "Route");
            return page;
        }

        static ReadbackCommsViewModel ReadBack(ReadbackCommsViewModel page)
        {
            // Execute returns while the readback is still running, so the wait on ReadBackFinished
            // comes before any result is read.
            page.ReadBackCommand.Execute(null);
            DeviceSide.Wait(() => page.ReadBackFinished, "the readback");
            return page;
        }

        static int Count(Func<SydeRexEntities, int> count)
        {
            // A new adapter on each call lets repeated polls inside DeviceSide.Wait see rows saved
            // since the last call.
            using (var db = DbAdapter.GetNewAdapter()) return count(db);
        }

        static string[] Wavs(DeviceSide side, long logger)
        {
            // Audio folders are named by the logger serial in uppercase hex. Files are sorted by
            // name, so the order of sizes is fixed. A missing folder gives an empty array, so
            // polling before the first file arrives does not throw.
            string folder = Path.Combine(side.DataFolder, "Audio", logger.ToString("X"));
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.wav").OrderBy(f => f).ToArray() : new string[0];
        }

        // The device's records and sounds, with what the batch's loggers hand over, in the database and data folder.
        static void AssertReadBack(DeviceSide side, long[] cnvs, int deployments)
        {
            // the records are saved by tasks the readback does not await
            DeviceSide.Wait(() => Count(db => db.Histograms.Count()) == cnvs.Length && Count(db => db.DeploymentRecords.Count()) == deployments, "the saves");
            // The counts have been reached by this point, so every row read below is already
            // saved.
            using (var db = DbAdapter.GetNewAdapter())
            {
                // Only A and B end up in the Loggers table, whether or not the batch named them.
                Assert.Equal(new[] { A, B }, db.Loggers.Select(l => l.serial).OrderBy(s => s).ToArray());
                // Ordering by logger, then by start time, fixes the order in which the cnv values
                // are compared.
                var saved = db.Epoches.OrderBy(e => e.logger_serial).ThenBy(e => e.start_date_time).ToList();
                Assert.Equal(cnvs, saved.Select(e => e.cnv));
                var first = saved[0];
                Assert.Equal(new DateTime(2025, 12, 16, 2, 30, 0), first.start_date_time);
                // The earliest epoch's thresholds, counts and duration are compared as one array,
                // so a mismatch shows all seven values.
                Assert.Equal(new int?[] { 19, 18, 17, 75, 60, 40, 900 }, new[] { first.TH4, first.TH3, first.TH2, first.CNT4, first.CNT3, first.CNT2, first.duration });
                // Every epoch carries the one configuration key 0x7B, and that configuration row
                // was saved as well.
                Assert.Equal(new long?[] { 0x7B }, saved.Select(e => e.config_guid).Distinct());
                Assert.NotNull(db.Configurations.Find(0x7BL));
                var bins = db.Histograms.ToList();
                // Each histogram holds 100 bins. Bin 35 of the first epoch's histogram is checked
                // as a sample value.
                Assert.All(bins, h => Assert.Equal(100, h.ListOfBins.Count));
                Assert.Equal(301, bins.Single(h => h.epoch_id == first.id).ListOfBins[35]);
                var deployment = db.DeploymentRecords.Single(d => d.logger == A);
                // The third argument rounds both values to four decimal places before they are
                // compared.
                Assert.Equal(51.50206, deployment.latitude.Value, 4);
                Assert.Equal(-0.12613, deployment.longitude.Value, 4);
                Assert.True(File.Exists(first.sound_file) && File.Exists(first.radio_sound_file));
            }
            // noise and radio file of each sound, as long as CORMETA says
            Assert.Equal(new long[] { 44 + 1500 * 2, 44 + 500 * 2 }, Wavs(side, A).Select(f => new FileInfo(f).Length));
            Assert.Equal(new long[] { 44 + 1000 * 2, 44 + 500 * 2 }, Wavs(side, B).Select(f => new FileInfo(f).Length));
        }

        [DatabaseFact]
        public void ReadBackOfABatchFillsTheDatabaseAndDataFolderSetsTheDeviceAndOffersUpload()
        {
            using (var side = new DeviceSide("readback.txt"))
            {
                // A then B in the batch, so both loggers are targeted as well as the device's own
                // store.
                var page = ReadBack(PageWithBatch(A, B));
                // FailedMessageList carries the outcome even on success. Here it holds only the
                // success text.
                Assert.Equal(new[] { Resources.sReadbackSuccess }, page.FailedMessageList);
                Assert.True(page.ReadbackResults);
                Assert.True(page.ShowMessagePrompt);
                AssertReadBack(side, new long[] { 40, 38, 42 }, 2);

                // The device stays connected after the readback, so it can be queried directly.
                var device = Device.Manager.ConnectedDevices.Single();
                var rtc = new RTC("/");
                Assert.True(device.QueryCommand(rtc).Success);
                // The device clock must be within two minutes of the PC clock after the readback.
                Assert.InRange((DateTime)rtc.DeviceDateTime.Value, DateTime.Now.AddMinutes(-2), DateTime.Now.AddMinutes(2));
                // These configuration keys are read back from the device to check the values the
                // readback left on it.
                var config = device.QueryCommand(new CommsConfig("/")).ResultData;
                Assert.Equal(new[] { "0", "1", "3", "5" }, new[] { config["ROP"], config["GPS LOCK"], config["AUTO DOWNLOAD THRESH"], config["COMMISSIONING DELAY"] });
            }
        }

        // Each recording goes to the logger's epoch at its own time, with a noise and a radio file of its own.
        [DatabaseFact]
        public void EachRecordingGoesToTheEpochOfItsTime()
        {
            using (new DeviceSide("readback-two-days.txt"))
            {
                // No batch is selected here, so no logger is targeted.
                var page = ReadBack(new ReadbackCommsViewModel(new SynchronizationContext()));
                Assert.Equal(new[] { Resources.sReadbackSuccess }, page.FailedMessageList);
                // The wait is for three epochs with a positive cnv, because the readback does not
                // await its saves.
                DeviceSide.Wait(() => Count(db => db.Epoches.Count(e => e.cnv > 0)) == 3, "the saves");
                using (var db = DbAdapter.GetNewAdapter())
                {
                    var epochs = db.Epoches.OrderBy(e => e.start_date_time).ToList();
                    // The third epoch has no sound file, shown as 0. The first two epochs have 500
                    // and 1200 samples, at two bytes each plus the 44-byte header.
                    Assert.Equal(new long[] { 44 + 500 * 2, 44 + 1200 * 2, 0 }, epochs.Select(e => e.sound_file == null ? 0 : new FileInfo(e.sound_file).Length));
                    // Only the first two epochs have radio files, of 300 and 400 samples.
                    Assert.Equal(new long[] { 44 + 300 * 2, 44 + 400 * 2 }, epochs.Take(2).Select(e => new FileInfo(e.radio_sound_file).Length));
                }
            }
        }

        [DatabaseFact]
        public void CancelStopsTheReadbackAndALoggerOutOfRangeIsReported()
        {
            using (var side = new DeviceSide("readback.txt"))
            {
                var page = PageWithBatch(Away, A);
                page.ReadBackCommand.Execute(null);
                // the device's own store is read; then the logger out of range is tried for seconds
                DeviceSide.Wait(() => Wavs(side, B).Length == 2, "the device's sound files");
                // The 1.5-second pause lands the cancel while Away is still being tried.
                Thread.Sleep(1500);
                page.CancelReadbackCommand.Execute(null);
                DeviceSide.Wait(() => page.ReadBackFinished, "the readback to stop");
                // There are three entries: the failed-loggers heading, one line per unreached
                // logger (its hex serial and the reason, ending in a newline), and a closing " "
                // entry.
                Assert.Equal(new[] { Resources.sReadbackFailedLoggers, "102300: " + Resources.sLoggerNotInRange + Environment.NewLine, " " }, page.FailedMessageList);
                // A cancelled readback offers no upload prompt.
                Assert.False(page.ShowMessagePrompt);
                // logger A, after the cancel, never handed over its epoch of 17/12
                Thread.Sleep(500);
                Assert.Equal(0, Count(db => db.Epoches.Count(e => e.start_date_time.Day == 17)));
            }
        }

        [DatabaseFact]
        public void ADeviceWithNothingStoredGivesNoData()
        {
            using (new DeviceSide("readback-empty.txt"))
            {
                var page = ReadBack(new ReadbackCommsViewModel(new SynchronizationContext()));
                // An empty device gives a single no-data message instead of the success text, with
                // no upload prompt and no loggers saved.
                Assert.Equal(new[] { Resources.sNoDataToReadback }, page.FailedMessageList);
                Assert.False(page.ShowMessagePrompt);
                Assert.Equal(0, Count(db => db.Loggers.Count()));
            }
        }

        [DatabaseFact]
        public void PluggingInTheDeviceReadsItBack()
        {
            using (var side = new DeviceSide("readback.txt"))
            {
                // Unreachable objects are collected and their finalizers run before GetPage is
                // called.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                // The page comes from GetPage rather than a constructor, and ClearCommand is run
                // on it before the plug-in.
                var page = ReadbackCommsViewModel.GetPage(new SynchronizationContext());
                page.ClearCommand.Command.Execute(null);
                // The current device list is kept. An empty value then stands for the unplug, and
                // restoring the saved value stands for plugging the device back in.
                string plugged = Environment.GetEnvironmentVariable("SYDEREX_USB_DEVICES");
                // as the main window's CommsDeviceConnectionBehavior joins the device change messages
                Device.Manager.RegisterForDeviceChange(IntPtr.Zero);
                try
                {
                    Environment.SetEnvironmentVariable("SYDEREX_USB_DEVICES", "");
                    // With the variable empty, the device change message makes the manager drop
                    // the device; the wait checks that isDeviceConnected went false.
                    Device.Manager.RegisterWindowsMessagesHandler(IntPtr.Zero, 0x0219, IntPtr.Zero, IntPtr.Zero);
                    DeviceSide.Wait(() => !Device.Manager.isDeviceConnected, "the device to be unplugged");
                    Environment.SetEnvironmentVariable("SYDEREX_USB_DEVICES", plugged);
                    Device.Manager.RegisterWindowsMessagesHandler(IntPtr.Zero, 0x0219, IntPtr.Zero, IntPtr.Zero);
                    // Waiting first for Reading and then for its end catches the automatic
                    // readback both starting and finishing.
                    DeviceSide.Wait(() => page.Reading, "the automatic readback");
                    DeviceSide.Wait(() => !page.Reading, "the automatic readback to end");
                }
                finally
                {
                    // The handlers registered above are removed even if a wait throws, so later
                    // tests have no device change handling left over.
                    Device.Manager.ClearDeviceHandlers();
                }
                Assert.Equal(new[] { Resources.sReadbackSuccess }, page.FailedMessageList);
                Assert.True(page.ShowMessagePrompt);
                // no logger is targeted: BatchContext.LoggerCollection, which it reads, is filled by nothing
                AssertReadBack(side, new long[] { 40, 42 }, 1);
            }
        }
    }
}
