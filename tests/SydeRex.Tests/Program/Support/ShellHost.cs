/*
 * Serves as the IShellView the shell view model is built with, supplying a plain
 * SynchronizationContext and a Close that does nothing. It snapshots the listed user settings and
 * the database path when constructed. Dispose writes them back, saves them and resets the path
 * through LocationSettings, so tests that change settings leave them as they found them. Open and
 * Toast poll the shell through DeviceSide.Wait, with its 60-second default.
 */
using System;
using System.Linq;
using System.Threading;
using GeneralSettings;
using Valmebex.MVVM;
using Valmebex.SydeRex.Application;
using Valmebex.SydeRex.Application.ViewModels;
using UserSettings = Valmebex.SydeRex.Properties.Settings;

namespace SydeRex.Tests.Program.Support
{
    // The main window's shell as the program makes it, and the user settings put back as they were.
    public sealed class ShellHost : IShellView, IDisposable
    {
        static readonly string[] Names = { "IsRestricted", "ProxyAuto", "ProxyDomain", "ProxyPort", "ProxyUsername", "ProxyPassword", "RemoteUsername", "RemotePassword" };
        /// <summary>
        /// Captured in the same order as Names, so index i in Dispose pairs each name with its own
        /// value.
        /// </summary>
        readonly object[] m_Values = Names.Select(n => UserSettings.Default[n]).ToArray();
        readonly string m_DBPath = GeneralSettings.Settings.Default.DBPath;
        /// <summary>
        /// The base SynchronizationContext posts work to the thread pool, so whatever the shell
        /// posts through it runs on a worker thread.
        /// </summary>
        public SynchronizationContext Context { get; } = new SynchronizationContext();
        public ShellViewModel Shell { get; }
        public ShellHost() { Shell = new ShellViewModel(this); }
        public void Close() { }

        // Runs a menu command and waits for the new page it shows.
        public T Open<T>(RelayCommand command) where T : Page
        {
            var before = Shell.CurrentPage;
            command.Execute(null);
            // The page must both change and be a T; a command that re-shows the same instance
            // waits until the timeout.
            DeviceSide.Wait(() => Shell.CurrentPage != before && Shell.CurrentPage is T, typeof(T).Name);
            return (T)Shell.CurrentPage;
        }

        /// <summary>
        /// A null Toast reads as a null DisplayName and never matches text.
        /// </summary>
        public void Toast(string text) => DeviceSide.Wait(() => Shell.Toast?.DisplayName == text, "the toast " + text);

        public void Dispose()
        {
            for (int i = 0; i < Names.Length; i++) UserSettings.Default[Names[i]] = m_Values[i];
            // Saving after the values are restored puts the persisted settings back as well.
            UserSettings.Default.Save();
            LocationSettings.SetDBPath(m_DBPath);
        }
    }
}
