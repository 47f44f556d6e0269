/*
 * Tests the local database layer: a data folder is chosen through LocationSettings or
 * DbAdapter.SetDataPath, and DbAdapter.GetNewAdapter opens a context on that folder's database.
 * The tests check the seed rows of a new database and read a saved logger back with its epochs,
 * histogram, deployment record and batch. They also switch between folders and check what deleting
 * a logger or a nameless configuration does to related rows. Each test starts with its own fresh
 * temporary folder.
 */
using System;
using System.IO;
using System.Linq;
using GeneralSettings;
using Valmebex.SydeRex.SydeRexDatabase;
using SydeRex.Tests.Program.Support;
using Xunit;

namespace SydeRex.Tests.Program.Database
{
    // Tests that point the data folder (GeneralSettings DBPath) somewhere run alone, one after another.
    [CollectionDefinition("DataFolder", DisableParallelization = true)]
    public class DataFolderCollection { }

    [Collection("DataFolder")]
    public class DatabaseTests
    {
        // A new temporary data folder (not yet made) set as the current one.
        static string NewDataFolder()
        {
            // A new GUID means the folder and its database do not exist yet; the first adapter
            // creates them.
            var folder = Path.Combine(Path.GetTempPath(), "syderex-db-" + Guid.NewGuid().ToString("N"));
            LocationSettings.SetDBPath(folder);
            return folder;
        }

        /// <summary>
        /// Saves a logger with two epochs added two ways: one through db.Epoches with
        /// logger_serial, one through the logger's collection with config_guid 0, the seeded
        /// Default configuration. It also saves a deployment record, a histogram on the first epoch
        /// and a "Street" batch holding the logger.
        /// </summary>
        static Logger SaveLogger(long serial)
        {
            using (var db = DbAdapter.GetNewAdapter())
            {
                var logger = db.Loggers.Add(new Logger { serial = serial, latitude = 51.5f });
                // The logger is saved before the epoch that refers to it by logger_serial.
                db.SaveChanges();
                var epoch = db.Epoches.Add(new Epoch { logger_serial = serial, start_date_time = new DateTime(2020, 5, 1, 2, 0, 0), cnv = 12, lcf = 3 });
                logger.Epoches.Add(new Epoch { start_date_time = new DateTime(2020, 5, 2, 2, 0, 0), duration = 900, config_guid = 0 });
                db.DeploymentRecords.Add(new DeploymentRecord { logger = serial, timestamp = new DateTime(2020, 4, 30), battery_voltage = 3.6f });
                db.SaveChanges();
                // The generated id is needed for the histogram's epoch_id.
                Assert.True(epoch.id > 0);
                // Bins 0, 300, 600 … 29700 (i * 300 for i from 0 to 99).
                db.Histograms.Add(new Histogram { epoch_id = epoch.id, timestamp = epoch.start_date_time, ListOfBins = Enumerable.Range(0, 100).Select(i => i * 300).ToList() });
                db.BatchDetails.Add(new BatchDetail { description = "Street", Loggers = { logger } });
                db.SaveChanges();
                return logger;
            }
        }

        [DatabaseFact]
        public void NewFolderGetsTheDatabaseWithItsSeedRows()
        {
            var folder = NewDataFolder();
            using (var db = DbAdapter.GetNewAdapter())
            {
                // The seed configuration has guid 0; its driveby_id points at driveby
                // configuration 1, which is disabled, and it has no broadcast configuration.
                var config = db.Configurations.Include("EpochConfigurations").FirstOrDefault(p => p.guid == 0);
                Assert.Equal("Default", config.name);
                Assert.Equal(1, db.DrivebyConfigurations.Find(config.driveby_id).id);
                Assert.False(config.DrivebyConfiguration.enabled.Value);
                Assert.Null(config.BroadcastConfiguration);
                Assert.False(db.Loggers.Any());
            }
            Assert.True(File.Exists(Path.Combine(folder, DbAdapter.FileName)));
            Assert.Equal(new Version(1, 0), DbAdapter.GetDatabaseVersion());
            // False for the folder just created, true for a folder that was never made.
            Assert.False(DbAdapter.IsDatabaseUpdateRequired(folder));
            Assert.True(DbAdapter.IsDatabaseUpdateRequired(folder + "-other"));
        }

        [DatabaseFact]
        public void LoggerWithEpochsAndHistogramIsReadBack()
        {
            NewDataFolder();
            SaveLogger(0x1A2B);
            using (var db = DbAdapter.GetNewAdapter())
            {
                // The key is a long, so the literal carries L; Entity Framework's Find matches the
                // key type.
                var logger = db.Loggers.Find(0x1A2BL);
                // SerialTitle is the serial in upper-case hex without a prefix.
                Assert.Equal("1A2B", logger.SerialTitle);
                Assert.Equal(51.5f, logger.latitude);
                Assert.Equal(3.6f, logger.DeploymentRecords.Single().battery_voltage);
                var epochs = logger.Epoches.OrderBy(e => e.start_date_time).ToList();
                Assert.Equal(2, epochs.Count);
                Assert.Equal(12, epochs[0].cnv);
                Assert.Equal(Enumerable.Range(0, 100).Select(i => i * 300), epochs[0].Histograms.Single().ListOfBins);
                Assert.Equal(new DateTime(2020, 5, 1, 2, 0, 0), epochs[0].Histograms.Single().timestamp);
                // The second epoch, saved with config_guid 0, reaches the seeded Default
                // configuration.
                Assert.Equal("Default", epochs[1].Configuration.name);
                Assert.Equal(0x1A2B, db.BatchDetails.Include("Loggers").Single().Loggers.Single().serial);
            }
        }

        [DatabaseFact]
        public void SetDataPathGivesThatFoldersDatabase()
        {
            var first = NewDataFolder();
            SaveLogger(7);
            var second = first + "-second";
            // Setting a second folder also changes the path LocationSettings reports; it gets its
            // own empty database, and switching back shows the first folder's logger.
            DbAdapter.SetDataPath(second);
            Assert.Equal(second, LocationSettings.GetCurrentPhocusDBPath());
            using (var db = DbAdapter.GetNewAdapter())
                Assert.False(db.Loggers.Any());
            DbAdapter.SetDataPath(first);
            using (var db = DbAdapter.GetNewAdapter())
                Assert.Equal(7, db.Loggers.Single().serial);
        }

        [DatabaseFact]
        public void DeletingALoggerDeletesItsDataAndNamelessConfigurationsCanGo()
        {
            NewDataFolder();
            SaveLogger(5);
            SaveLogger(6);
            using (var db = DbAdapter.GetNewAdapter())
            {
                // A configuration with no name (guid 42) is given to logger 6's 900-second epoch.
                db.Configurations.Add(new Configuration { guid = 42, duration = 900 });
                db.Epoches.First(e => e.logger_serial == 6 && e.duration == 900).config_guid = 42;
                db.SaveChanges();
            }
            using (var db = DbAdapter.GetNewAdapter())
            {
                db.Loggers.Remove(db.Loggers.FirstOrDefault(l => l.serial == 5));
                // Single works because the seed configuration is named "Default", so guid 42 is
                // the only nameless one.
                db.Configurations.Remove(db.Configurations.Single(c => c.name == null));
                db.SaveChanges();
            }
            using (var db = DbAdapter.GetNewAdapter())
            {
                Assert.Equal(6, db.Loggers.Single().serial);
                Assert.True(db.Epoches.All(e => e.logger_serial == 6));
                // Two of the four epochs are left, both belonging to logger 6.
                Assert.Equal(2, db.Epoches.Count());
                // Removing the configuration clears the epoch's config_guid rather than deleting
                // the epoch.
                Assert.Null(db.Epoches.First(e => e.duration == 900).config_guid);
                Assert.Equal(1, db.Histograms.Count());
                Assert.Equal(6, db.DeploymentRecords.Single().logger);
                // Two "Street" batches remain: the one that held logger 5 is now empty and the
                // other still holds logger 6.
                Assert.Equal(new[] { 0, 1 }, db.BatchDetails.Select(b => b.Loggers.Count).OrderBy(n => n));
                Assert.Equal(1, db.DrivebyConfigurations.Count());
            }
        }
    }
}
