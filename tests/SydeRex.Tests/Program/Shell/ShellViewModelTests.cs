/*
 * Checks that the shell reacts to its main menu and to posted messages. Each test instance points
 * DbAdapter at its own temp folder, builds the shell through ShellHost, and records every
 * CurrentPage, Toast or Dialog value the shell raises. Those values can arrive on another thread,
 * so Shown polls the record until a matching item appears. The tests then run menu commands or
 * post messages and check what the shell showed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Valmebex.MVVM.Messaging;
using Valmebex.SydeRex.Application;
using Valmebex.SydeRex.Application.ViewModels;
using Valmebex.SydeRex.SydeRexDatabase;
using SydeRex.Tests.Program.Support;
using Xunit;

namespace SydeRex.Tests.Program.Shell
{
    // The shell view model as the main window makes it: messages reach it on a worker thread.
    [Collection("DataFolder")]
    public class ShellViewModelTests
    {

        /// <summary>
        /// Filled by the PropertyChanged handler on whatever thread raises the event and read by
        /// Shown, so both sides take the lock on this list.
        /// </summary>
        readonly List<object> m_Seen = new List<object>();
        readonly ShellViewModel m_Shell;
        /// <summary>
        /// The GUID keeps each test instance's data folder apart from any other.
        /// </summary>
        readonly string m_Folder = Path.Combine(Path.GetTempPath(), "syderex-shell-" + Guid.NewGuid().ToString("N"));

        // Starts as the program does (data folder, then the shell) and records each page, toast and dialog it takes.
        public ShellViewModelTests()
        {
            // The settings page later reports this folder as its DBPath, which the first test
            // compares against.
            DbAdapter.SetDataPath(m_Folder);
            m_Shell = new ShellHost().Shell;
            m_Shell.PropertyChanged += (s, e) =>
            {
                // Any property other than CurrentPage or Toast records the Dialog value, so a
                // dialog closing adds a null entry, which OfType<T> in Shown skips.
                lock (m_Seen) m_Seen.Add(e.PropertyName == "CurrentPage" ? m_Shell.CurrentPage : e.PropertyName == "Toast" ? (object)m_Shell.Toast : m_Shell.Dialog);
            };
        }

        /// <summary>
        /// Returns the oldest recorded item of type T that satisfies match, so an earlier page of
        /// the same type wins over a later one.
        /// </summary>
        T Shown<T>(Func<T, bool> match = null) where T : class
        {
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed < TimeSpan.FromSeconds(10))
            {
                lock (m_Seen)
                {
                    var found = m_Seen.OfType<T>().FirstOrDefault(match ?? (x => true));
                    if (found != null) return found;
                }
                // Sleeps outside the lock so the event handler can keep adding entries.
                Thread.Sleep(20);
            }
            throw new TimeoutException("the shell never showed a " + typeof(T).Name);
        }

        [DatabaseFact]
        public void MainMenuSettingsAndAboutShowTheirPages()
        {
            m_Shell.MainMenu.Settings.Execute(null);
            Assert.Equal(m_Folder, Shown<SettingsViewModel>().DBPath);
            m_Shell.MainMenu.About.Execute(null);
            // The database version is compared as its ToString text, the form the About page
            // exposes.
            Assert.Equal(DbAdapter.GetDatabaseVersion().ToString(), Shown<AboutViewModel>().DatabaseVersion);
        }

        [DatabaseFact]
        public void KeepsTheToastAndTheDialogUntilItCloses()
        {
            var toast = new Toast { DisplayName = "Settings saved" };
            Mediator.PostMessage(MessageKeys.ShowToast, toast);
            // Matching on the reference ensures a toast recorded by some other path cannot satisfy
            // the wait.
            Assert.Same(toast, Shown<Toast>(t => t == toast));

            var dialog = DialogViewModel.ShowDialog("Header", "Content");
            Assert.Same(dialog, Shown<DialogViewModel>(d => d == dialog));
            // The dialog must carry exactly one command, or Single throws; running that command
            // closes it.
            dialog.Commands.Single().Command.Execute(null);
            // Checked at once, with no polling, so the close is expected to clear Dialog before
            // Execute returns.
            Assert.Null(m_Shell.Dialog);
        }
    }
}
