/*
 * Exercises the cloud path end to end. Each test points the database at a fresh data folder and
 * fills it with loggers. It then drives upload, download or remote programming through
 * ReadbackCommsViewModel or RemoteRoutine. Results are checked in what the service fixture wrote
 * under ServiceFolder (a JSON file per user and serial, an XML file per configured serial) or in
 * what came back into the local database. The constructor puts the fixture's password back into
 * the shared settings before each test, so a test that sets a wrong one does not affect the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web.Script.Serialization;
using Valmebex.Data;
using Valmebex.MVVM;
using Valmebex.MVVM.Messaging;
using Valmebex.SydeRex.Application;
using Valmebex.SydeRex.Application.ViewModels;
using Valmebex.SydeRex.Foundation;
using Valmebex.SydeRex.PhocusServiceClient;
using Valmebex.SydeRex.Properties;
using Valmebex.SydeRex.SydeRexDatabase;
using SydeRex.Tests.Program.Support;
using SydeRex.Tests.Support;
using Xunit;

namespace SydeRex.Tests.Program.Cloud
{
    // Upload, download and remote programming through the real view model, RemoteRoutine, ServiceHelper and
    // WCF client against the cloud stand-in, reached through the proxy settings.
    [Collection("DataFolder")]
    public class CloudTests : IClassFixture<CloudServiceFixture>
    {
        /// <summary>
        /// A small fixed byte array written as the first epoch's sound file; tests compare it byte
        /// for byte with the SoundData the service stores and with the file a download writes back.
        /// </summary>
        static readonly byte[] Wav = { 82, 73, 70, 70, 36, 0, 0, 0, 87, 65, 86, 69, 1, 2, 3, 255 };
        /// <summary>
        /// Start of the first saved epoch; the second starts a day later and the deployment record
        /// is a day earlier, and download tests build their date windows around it.
        /// </summary>
        static readonly DateTime March = new DateTime(2024, 3, 10, 2, 0, 0);
        readonly CloudServiceFixture service;
        /// <summary>
        /// The limit is raised because a stored logger carries its sound as a JSON array of
        /// numbers, which in the long-recording test runs past the serializer's default maximum
        /// length.
        /// </summary>
        readonly JavaScriptSerializer json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

        public CloudTests(CloudServiceFixture service)
        {
            this.service = service;
            // xUnit makes a new instance for each test, so this undoes any wrong password an
            // earlier test left in the shared settings.
            Settings.Default.RemotePassword = CloudServiceFixture.Password;
        }

        /// <summary>
        /// Records the display name of every toast published under MessageKeys.ShowToast; Texts is
        /// locked on both sides because toasts may arrive on another thread while the test polls.
        /// </summary>
        class ToastSink : ViewModel
        {
            public readonly List<string> Texts = new List<string>();

            [MediatorMessageSink(MessageKeys.ShowToast)]
            void OnToast(Toast toast) { lock (Texts) Texts.Add(toast.DisplayName); }

            public bool Saw(string text)
            {
                // Polls for up to 10 seconds for a toast containing the text; it returns false on
                // timeout, so the caller's Assert.True fails instead of hanging.
                return SpinWait.SpinUntil(() => { lock (Texts) return Texts.Any(t => t.Contains(text)); }, 10000);
            }
        }

        string NewDataFolder()
        {
            // A unique folder under the fixture's Root gives each test its own empty database.
            string folder = Path.Combine(service.Root, "data-" + Guid.NewGuid().ToString("N"));
            DbAdapter.SetDataPath(folder);
            return folder;
        }

        // A logger with two epochs (the first with a WAV file and a histogram) and a deployment record.
        void SaveLogger(long serial)
        {
            // The sound file is named by serial so that two loggers saved in one test keep
            // separate files.
            string wav = Path.Combine(service.Root, serial + ".wav");
            File.WriteAllBytes(wav, Wav);
            using (var db = DbAdapter.GetNewAdapter())
            {
                var logger = db.Loggers.Add(new Logger { serial = serial, latitude = 51.5f, phone = "07700900123" });
                logger.Epoches.Add(new Epoch { start_date_time = March, cnv = 40, lcf = 3, duration = 7200, TH2 = 20, CNT2 = 5, sound_file = wav });
                logger.Epoches.Add(new Epoch { start_date_time = March.AddDays(1), cnv = 41, lcf = 4 });
                logger.DeploymentRecords.Add(new DeploymentRecord { timestamp = March.AddDays(-1), battery_voltage = 3.6f });
                // Saving here gives the epochs their database ids, which the histogram below needs
                // for epoch_id.
                db.SaveChanges();
                var first = logger.Epoches.First(e => e.sound_file != null);
                // 100 bins holding 0..99; AssertStored reads them back after they pass through the
                // service.
                db.Histograms.Add(new Histogram { epoch_id = first.id, timestamp = March, ListOfBins = Enumerable.Range(0, 100).ToList() });
                db.SaveChanges();
            }
        }

        string StoredFile(long serial, Guid? user = null)
        {
            // Follows the service layout ServiceFolder/<user id>/<serial>.json, with the uploading
            // user as the default.
            return Path.Combine(service.ServiceFolder, (user ?? CloudServiceFixture.UserId).ToString(), serial + ".json");
        }

        void AssertStored(long serial)
        {
            // Checks that every part SaveLogger wrote arrived: phone, owner, both epochs by CNV,
            // and the first epoch's sound, duration and bins, plus the deployment's battery
            // voltage.
            var stored = json.Deserialize<LoggerDataTransfer>(File.ReadAllText(StoredFile(serial)));
            Assert.Equal(serial, stored.serial);
            Assert.Equal("07700900123", stored.phone_number);
            Assert.Equal(CloudServiceFixture.UserId, stored.UserID);
            Assert.Equal(new[] { 40, 41 }, stored.Epochs.Select(e => e.CNV).OrderBy(c => c));
            var first = stored.Epochs.Single(e => e.CNV == 40);
            Assert.Equal(Wav, first.SoundData);
            Assert.Equal(7200, first.Duration);
            // The transfer holds bins in the form Histogram keeps in bins_array; setting that and
            // reading ListOfBins turns them back into the 100 numbers.
            Assert.Equal(Enumerable.Range(0, 100), new Histogram { bins_array = first.Histograms.Single().bins }.ListOfBins);
            Assert.Equal(3.6f, stored.Deployments.Single().battery_voltage);
        }

        static bool DatabaseEmpty()
        {
            // True when no Logger rows remain; it shows a successful upload emptied the database
            // and a refused one did not.
            using (var db = DbAdapter.GetNewAdapter()) return !db.Loggers.Any();
        }

        [DatabaseFact]
        public void UploadCommandAndDeletePromptUploadTheLoggersThenEmptyTheDatabase()
        {
            NewDataFolder();
            SaveLogger(0x1A2B);
            var toasts = new ToastSink();
            // A plain SynchronizationContext posts callbacks to the thread pool, so the view model
            // runs without a UI thread.
            var page = new ReadbackCommsViewModel(new SynchronizationContext());
            page.UploadCommand.Execute(null);
            // Waits up to 60 seconds; a timeout makes the assertion fail.
            Assert.True(SpinWait.SpinUntil(() => page.UploadFinished, 60000));
            AssertStored(0x1A2B);
            Assert.True(DatabaseEmpty());
            Assert.True(toasts.Saw("uploaded successfully"));

            SaveLogger(0x1A2C);
            // The second route: the delete prompt's Yes command must also upload before it empties
            // the database.
            page.YesDeleteCommand.Command.Execute(null);
            // UploadFinished already went true in the first upload, so completion here is judged
            // by IsBusy clearing.
            Assert.True(SpinWait.SpinUntil(() => !page.IsBusy, 60000));
            AssertStored(0x1A2C);
            Assert.True(DatabaseEmpty());
            // Keeps the sink reachable to the end of the test.
            GC.KeepAlive(toasts);
        }

        [DatabaseFact]
        public void UploadThatIsRefusedOrFailsDeletesNothing()
        {
            NewDataFolder();
            SaveLogger(0x2B3C);
            // Set after the constructor ran, so only this test's first upload uses it.
            Settings.Default.RemotePassword = "wrong";
            var toasts = new ToastSink();
            var page = new ReadbackCommsViewModel(new SynchronizationContext());
            page.UploadCommand.Execute(null);
            Assert.True(SpinWait.SpinUntil(() => page.UploadFinished, 60000));
            Assert.True(toasts.Saw("Invalid Credentials"));
            Assert.False(DatabaseEmpty());
            // A refused upload leaves no JSON file on the service side.
            Assert.False(File.Exists(StoredFile(0x2B3C)));

            // The service fails (500) on a logger whose stored record it cannot read; the other logger still goes up.
            SaveLogger(0x2B3D);
            // Invalid JSON where the service keeps this serial's record makes only that logger's
            // upload go wrong.
            File.WriteAllText(StoredFile(0x2B3D), "{unreadable");
            Settings.Default.RemotePassword = CloudServiceFixture.Password;
            // Clears earlier toasts so that Saw below can only match toasts from the second
            // upload.
            lock (toasts.Texts) toasts.Texts.Clear();
            page.UploadCommand.Execute(null);
            Assert.True(SpinWait.SpinUntil(() => page.UploadFinished, 60000));
            Assert.True(toasts.Saw("Data has not been deleted"));
            AssertStored(0x2B3C);
            // Both loggers stay local even though 0x2B3C reached the service: one failed logger
            // means nothing is deleted.
            using (var db = DbAdapter.GetNewAdapter()) Assert.Equal(2, db.Loggers.Count());
        }

        [DatabaseFact]
        public void DownloadBySerialAndByDatesFillsAnEmptyDatabase()
        {
            // What the service holds for the reader: a logger with two epochs in March and one in May, one with May only.
            Guid reader = CloudServiceFixture.ReaderId;
            // Builds a transfer epoch with the fixed sound and one histogram of bins 5..104,
            // encoded through Histogram.bins_array.
            Func<DateTime, int, EpochDataTransfer> epoch = (start, cnv) => new EpochDataTransfer
            {
                StartDate = start, CNV = cnv, LCF = 2, Duration = 7200, SoundData = Wav,
                Histograms = new[] { new HistrogramDataTransfer { timestamp = start, bins = new Histogram { ListOfBins = Enumerable.Range(5, 100).ToList() }.bins_array } }
            };
            // The reader's folder must exist before files are written into it; serial 0 only
            // serves to compute its path.
            Directory.CreateDirectory(Path.GetDirectoryName(StoredFile(0, reader)));
            File.WriteAllText(StoredFile(0x3C4D, reader), json.Serialize(new LoggerDataTransfer
            {
                serial = 0x3C4D, phone_number = "07700900456", UserID = reader,
                Epochs = new[] { epoch(March, 50), epoch(March.AddDays(2), 51), epoch(March.AddMonths(2), 52) },
                Deployments = new[] { new DeploymentDataTransfer { timestamp = March.AddDays(-1), temperature = 11.5f } }
            }));
            File.WriteAllText(StoredFile(0x3C4E, reader), json.Serialize(new LoggerDataTransfer
            {
                serial = 0x3C4E, UserID = reader, Epochs = new[] { epoch(March.AddMonths(2), 60) }
            }));
            IPhocusRoutine routine = new RemoteRoutine();
            // The window is the month of March: CNV 50 and 51 fall inside it, 52 two months later
            // does not, and the second logger has nothing in it.
            DateTime from = new DateTime(2024, 3, 1), to = new DateTime(2024, 3, 31);

            // One pass asks for the serial explicitly, the other passes an empty list and
            // downloads by dates for all of the reader's loggers; each pass starts from a new
            // empty folder.
            foreach (var serials in new[] { new List<int> { 0x3C4D }, new List<int>() })
            {
                NewDataFolder();
                var result = new RoutineResult();
                Assert.True(routine.DownloadLoggers(CloudServiceFixture.Reader, CloudServiceFixture.ReaderPassword, serials, from, to, ref result));
                // Messages are keyed by serial in hex without a prefix, so 0x3C4D reports under
                // "3C4D".
                Assert.Contains(Resources.sDownloadSuccess, result.Messages["3C4D"].ToString());
                using (var db = DbAdapter.GetNewAdapter())
                {
                    var logger = db.Loggers.Single();
                    Assert.Equal(0x3C4D, logger.serial);
                    Assert.Equal("07700900456", logger.phone);
                    // Only the two epochs inside the window arrive.
                    Assert.Equal(new long[] { 50, 51 }, logger.Epoches.Select(e => e.cnv).OrderBy(c => c));
                    Assert.Equal(11.5f, logger.DeploymentRecords.Single().temperature);
                    foreach (var e in logger.Epoches)
                    {
                        Assert.Equal(Enumerable.Range(5, 100), e.Histograms.Single().ListOfBins);
                        // The download writes the sound to a local file and stores its path in
                        // sound_file.
                        Assert.Equal(Wav, File.ReadAllBytes(e.sound_file));
                    }
                }
                // Only the by-dates pass considers the second logger, which is reported as having
                // no data in the window.
                if (serials.Count == 0)
                    Assert.Contains(Resources.sNoDataForDates, result.Messages["3C4E"].ToString());
            }

            NewDataFolder();
            var refused = new RoutineResult();
            // A refused login is reported under Resources.sLogIn rather than a serial, and nothing
            // is written to the database.
            routine.DownloadLoggers(CloudServiceFixture.Reader, "wrong", new List<int> { 0x3C4D }, from, to, ref refused);
            Assert.Contains(Resources.sFailedLogin, refused.Messages[Resources.sLogIn].ToString());
            Assert.True(DatabaseEmpty());
        }

        [Fact]
        public void CredentialsWhoseBase64HasPlusAndSlashSignIn()
        {
            Assert.Equal(CloudServiceFixture.MapperId, ServiceHelper.CheckUsername(CloudServiceFixture.Mapper, CloudServiceFixture.MapperPassword));
        }

        [DatabaseFact]
        public void UploadKeepsTextOutsideAscii()
        {
            // The phone text holds characters outside ASCII, which must come through the upload
            // and the service's JSON file unchanged.
            const string phone = "07700 900789 \u2013 Jos\u00e9";
            NewDataFolder();
            using (var db = DbAdapter.GetNewAdapter())
            {
                db.Loggers.Add(new Logger { serial = 0x5E6F, phone = phone });
                db.SaveChanges();
            }
            Assert.Equal("OK", ((IPhocusRoutine)new RemoteRoutine()).UploadLoggers(CloudServiceFixture.User, CloudServiceFixture.Password));
            Assert.Equal(phone, json.Deserialize<LoggerDataTransfer>(File.ReadAllText(StoredFile(0x5E6F))).phone_number);
        }

        // 600 KB of sound is 2.4 million characters of JSON (a byte array goes as a list of numbers).
        [DatabaseFact]
        public void LoggerWithALongRecordingGoesUpAndComesBack()
        {
            // Every byte is 255 so each is written as "255," (four characters), which makes 600000
            // bytes into 2.4 million characters.
            byte[] sound = Enumerable.Repeat((byte)255, 600000).ToArray();
            string wav = Path.Combine(service.Root, "long.wav");
            File.WriteAllBytes(wav, sound);
            NewDataFolder();
            using (var db = DbAdapter.GetNewAdapter())
            {
                // One epoch with no histogram or deployment, so the round trip tests the sound
                // alone.
                db.Loggers.Add(new Logger { serial = 0x6F70 }).Epoches.Add(new Epoch { start_date_time = March, cnv = 40, sound_file = wav });
                db.SaveChanges();
            }
            IPhocusRoutine routine = new RemoteRoutine();
            Assert.Equal("OK", routine.UploadLoggers(CloudServiceFixture.User, CloudServiceFixture.Password));

            NewDataFolder();
            var result = new RoutineResult();
            // A window of one day on either side of the epoch start.
            routine.DownloadLoggers(CloudServiceFixture.User, CloudServiceFixture.Password, new List<int> { 0x6F70 }, March.AddDays(-1), March.AddDays(1), ref result);
            Assert.Contains(Resources.sDownloadSuccess, result.Messages["6F70"].ToString());
            using (var db = DbAdapter.GetNewAdapter()) Assert.Equal(sound, File.ReadAllBytes(db.Epoches.Single().sound_file));
        }

        // Finnish writes times as 21.30.00; the service reads the dates of a download with colons.
        [DatabaseFact]
        public void DownloadUnderACultureWithDotsInTimes()
        {
            // Non-zero hours and minutes, so the culture's time separator shows up wherever these
            // dates are written as text.
            DateTime june = new DateTime(2024, 6, 1, 21, 30, 0);
            Directory.CreateDirectory(Path.GetDirectoryName(StoredFile(0, CloudServiceFixture.ReaderId)));
            File.WriteAllText(StoredFile(0x7071, CloudServiceFixture.ReaderId), json.Serialize(new LoggerDataTransfer
            {
                serial = 0x7071, UserID = CloudServiceFixture.ReaderId, Epochs = new[] { new EpochDataTransfer { StartDate = june, CNV = 70 } }
            }));
            IPhocusRoutine routine = new RemoteRoutine();
            // Both the by-serial and the by-dates pass must succeed under fi-FI, with a window one
            // hour either side of the epoch.
            Culture.Run("fi-FI", () =>
            {
                foreach (var serials in new[] { new List<int> { 0x7071 }, new List<int>() })
                {
                    NewDataFolder();
                    var result = new RoutineResult();
                    routine.DownloadLoggers(CloudServiceFixture.Reader, CloudServiceFixture.ReaderPassword, serials, june.AddHours(-1), june.AddHours(1), ref result);
                    Assert.Contains(Resources.sDownloadSuccess, result.Messages["7071"].ToString());
                }
            });
        }

        [DatabaseFact]
        public void ProgramUploadsTheConfigurationForEachSerial()
        {
            NewDataFolder();
            // The configuration sent to two serials; Program must return true with no messages and
            // leave an XML file for each serial under ServiceFolder/config.
            var config = new Configuration { guid = 7, name = "Night", duration = 7200, max_seconds_histogram = 5, survey_mode = false, threshold = 12 };
            config.EpochConfigurations.Add(new EpochConfiguration { start_time = March, Threshold = 12 });
            IPhocusRoutine routine = new RemoteRoutine();
            var result = new RoutineResult();
            Assert.True(routine.Program(new List<int> { 0x4D5E, 0x4D5F }, config, ref result));
            Assert.False(result.HasMessages);
            foreach (int serial in new[] { 0x4D5E, 0x4D5F })
            {
                var stored = System.Xml.Linq.XElement.Load(Path.Combine(service.ServiceFolder, "config", serial + ".xml"));
                // Matches on local name so any XML namespace in the stored file does not affect
                // the lookup.
                Func<string, string> member = name => stored.Elements().Single(e => e.Name.LocalName == name).Value;
                Assert.Equal("Night", member("name"));
                Assert.Equal("7200", member("duration"));
                Assert.Equal("12", member("Threshold"));
                // user_id is not set on the configuration given; the stored value comes from the
                // login.
                Assert.Equal(CloudServiceFixture.UserId.ToString(), member("user_id"));
                // One EpochConfigs child, matching the one EpochConfiguration added above.
                Assert.Single(stored.Elements().Single(e => e.Name.LocalName == "EpochConfigs").Elements());
            }

            // With a wrong password Program returns false, reports under sLogIn and stores nothing
            // for the new serial.
            Settings.Default.RemotePassword = "wrong";
            result = new RoutineResult();
            Assert.False(routine.Program(new List<int> { 0x4D60 }, config, ref result));
            Assert.Contains(Resources.sFailedLogin, result.Messages[Resources.sLogIn].ToString());
            Assert.False(File.Exists(Path.Combine(service.ServiceFolder, "config", 0x4D60 + ".xml")));
        }
    }
}
