/*
 * Drives the settings and about pages through a ShellHost. Saving a new data folder switches the
 * database in use and keeps the remote and proxy values in the user settings, and restore brings
 * back the default path. Lock messages toggle whether the folder can change, and the restricted
 * flag saved in settings shows on the about page and the main menu. Each test starts from a
 * DeviceSide, whose DataFolder the settings page reports as its path.
 */
using System;
using System.IO;
using System.Linq;
using GeneralSettings;
using SydeRex.Tests.Program.Support;
using Valmebex.MVVM.Messaging;
using Valmebex.SydeRex.Application;
using Valmebex.SydeRex.Application.ViewModels;
using Valmebex.SydeRex.SydeRexDatabase;
using Xunit;
using UserSettings = Valmebex.SydeRex.Properties.Settings;

namespace SydeRex.Tests.Program.Jobs
{
    [Collection("DataFolder")]
    public class SettingsJobTests
    {
        /// <summary>
        /// Counts batches in whichever database is current, which shows which folder's database is
        /// active.
        /// </summary>
        static int Batches(string description)
        {
            using (var ctx = DbAdapter.GetNewAdapter()) return ctx.BatchDetails.Count(b => b.description == description);
        }

        [DatabaseFact]
        public void SaveTakesANewDataFolderForTheDatabaseAndKeepsProxyAndCredentials()
        {
            using (var side = new DeviceSide())
            using (var host = new ShellHost())
            {
                // A batch saved in the first folder's database marks which database is in use.
                using (var ctx = DbAdapter.GetNewAdapter()) { ctx.BatchDetails.Add(new BatchDetail { description = "North" }); ctx.SaveChanges(); }
                var settings = host.Open<SettingsViewModel>(host.Shell.MainMenu.Settings);
                Assert.Equal(side.DataFolder, settings.DBPath);
                string other = Path.Combine(side.DataFolder, "other");
                settings.DBPath = other;
                settings.Username = "surveyor"; settings.Password = "secret";
                settings.AutoProxy = false; settings.ProxyDomain = "http://127.0.0.1"; settings.ProxyPort = "8080";
                settings.ProxyUsername = "proxyuser"; settings.ProxyPassword = "proxypass";
                settings.SaveCommand.Command.Execute(null);
                host.Toast("Settings saved");
                // Saving creates a database file in the new folder. That database holds no North
                // batch but does hold the Default configuration under key 0.
                Assert.True(File.Exists(Path.Combine(other, DbAdapter.FileName)));
                Assert.Equal(0, Batches("North"));
                using (var ctx = DbAdapter.GetNewAdapter()) Assert.Equal("Default", ctx.Configurations.Find(0L).name);

                // Kept: in the saved settings file and on a new settings page.
                var saved = new UserSettings();
                // A new Settings instance loads what was saved, apart from the page that saved it.
                Assert.Equal(new object[] { "surveyor", "secret", false, "http://127.0.0.1", "8080", "proxyuser", "proxypass" },
                    new object[] { saved.RemoteUsername, saved.RemotePassword, saved.ProxyAuto, saved.ProxyDomain, saved.ProxyPort, saved.ProxyUsername, saved.ProxyPassword });
                var again = host.Open<SettingsViewModel>(host.Shell.MainMenu.Settings);
                // With AutoProxy saved as false, the reopened page shows ProxyEdit as true.
                Assert.Equal(new object[] { other, "surveyor", "secret", false, true, "http://127.0.0.1", "8080", "proxyuser", "proxypass" },
                    new object[] { again.DBPath, again.Username, again.Password, again.AutoProxy, again.ProxyEdit, again.ProxyDomain, again.ProxyPort, again.ProxyUsername, again.ProxyPassword });

                // Back to the first folder: its database (and batch) is the one in use again.
                again.DBPath = side.DataFolder;
                again.SaveCommand.Command.Execute(null);
                // Switching back makes the first folder current again, and its North batch counts
                // once more.
                Assert.Equal(side.DataFolder, LocationSettings.GetCurrentPhocusDBPath());
                Assert.Equal(1, Batches("North"));
            }
        }

        [DatabaseFact]
        public void RestoreGivesBackTheDefaultPathAndAReadbackLocksTheFolder()
        {
            using (new DeviceSide())
            using (var host = new ShellHost())
            {
                var settings = host.Open<SettingsViewModel>(host.Shell.MainMenu.Settings);
                // Restore sets both the page's path and the current path to the default.
                settings.RestoreCommand.Command.Execute(null);
                host.Toast("Default path restored");
                Assert.Equal(LocationSettings.GetDefaultPath(), settings.DBPath);
                Assert.Equal(LocationSettings.GetDefaultPath(), LocationSettings.GetCurrentPhocusDBPath());

                // ReadBackFinished starts true. CannotUpdateDataPath clears it and
                // CanUpdateDataPath sets it again, and the waits cover delivery through the
                // Mediator.
                Assert.True(settings.ReadBackFinished);
                Mediator.PostMessage(MessageKeys.CannotUpdateDataPath);
                DeviceSide.Wait(() => !settings.ReadBackFinished, "the folder to lock");
                Mediator.PostMessage(MessageKeys.CanUpdateDataPath);
                DeviceSide.Wait(() => settings.ReadBackFinished, "the folder to unlock");
            }
        }

        [DatabaseFact]
        public void AboutShowsTheVersionsAndTheRestrictedFlagSavedInSettings()
        {
            using (new DeviceSide())
            using (var host = new ShellHost())
            {
                // The flag is cleared first, so the about page starts unrestricted whatever an
                // earlier run saved.
                UserSettings.Default.IsRestricted = false;
                var about = host.Open<AboutViewModel>(host.Shell.MainMenu.About);
                // VersionNumber is the application assembly's version.
                Assert.Equal(typeof(AboutViewModel).Assembly.GetName().Version.ToString(), about.VersionNumber);
                Assert.Equal("1.0", about.DatabaseVersion);
                Assert.Equal("", about.Restricted);
                Assert.True(host.Shell.MainMenu.IsNotRestricted);

                var settings = host.Open<SettingsViewModel>(host.Shell.MainMenu.Settings);
                // Saving the flag through the settings page changes both a newly opened about page
                // and the main menu.
                settings.IsRestricted = true;
                settings.SaveCommand.Command.Execute(null);
                about = host.Open<AboutViewModel>(host.Shell.MainMenu.About);
                Assert.StartsWith("Restricted", about.Restricted);
                Assert.True(about.IsRestricted);
                Assert.False(host.Shell.MainMenu.IsNotRestricted);
            }
        }
    }
}
