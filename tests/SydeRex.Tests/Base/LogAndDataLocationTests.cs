/*
 * Exercises the static Log and DataLocation helpers against real temporary folders. The log test
 * sets the root, refreshes the daily file, writes three tagged entries, waits for them through the
 * output history and reads them back with TryParseLine. The data test creates the shared folder
 * under common application data and writes byte files into it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Valmebex.Utilities;
using Xunit;

namespace SydeRex.Tests.Base
{
    // One class: both write through the one static log, so they must not run side by side.
    public class LogAndDataLocationTests
    {
        [Fact]
        public void LogWritesTaggedLinesToTheDailyFileAndDropsOldLogs()
        {
            var root = Path.Combine(Path.GetTempPath(), "syderex-log", "App_Data");
            if (Directory.Exists(root)) Directory.Delete(root, true);
            Directory.CreateDirectory(root);
            var oldLog = Path.Combine(root, "Log v0 2000.01.01.txt");
            var other = Path.Combine(root, "notes.txt");
            foreach (var f in new[] { oldLog, other })
            {
                File.WriteAllText(f, "");
                // Both files are aged eight days, but only the one named like a log is expected to
                // go, so old files are purged by name as well as age.
                File.SetLastAccessTime(f, DateTime.Now.AddDays(-8));
            }

            Log.SetRootPath(root);
            Log.RefreshLogFile();
            Log.WebAppLogFile(GetType().Assembly);
            Assert.Equal(root, Log.LogFile.DirectoryName);
            Assert.StartsWith("Log v", Log.LogFile.Name);
            Assert.EndsWith(DateTime.Now.ToString("yyyy.MM.dd") + ".txt", Log.LogFile.Name);
            Assert.False(File.Exists(oldLog));
            Assert.True(File.Exists(other));

            Log.Message("T1", "hello");
            Log.Warning("T2", "careful");
            Log.Error("T3", "bad", new Exception("boom"));
            // Writing is not immediate: the history is polled up to 100 times at 50 ms, about five
            // seconds, until the four lines are in, the exception adding one.
            for (int i = 0; i < 100 && Log.OutputProvider.GetLogHistory(10).Count() < 4; i++) Thread.Sleep(50);

            var entries = File.ReadAllLines(Log.LogFile.FullName)
                .Select(l => Log.TryParseLine(l, out var tag, out var time, out var text) ? tag + "|" + text : null)
                .Where(e => e != null).ToList();
            // Warnings and errors carry a tab-separated WARNING or ERROR prefix, and the exception
            // is its own line under the same tag. Only the last four lines are compared, since the
            // file may hold earlier ones.
            Assert.Equal(new[] { "T1|hello", "T2|WARNING\tcareful", "T3|ERROR\tbad", "T3|ERROR\tSystem.Exception: boom" },
                entries.Skip(entries.Count - 4));
            // Lines starting with '>' carry a parseable timestamp, while a bare tag-tab-text line
            // is rejected.
            Assert.True(Log.TryParseLine(File.ReadLines(Log.LogFile.FullName).Last(l => l.StartsWith(">")), out _, out var stamp, out _));
            Assert.True((DateTime.Now - stamp).Duration() < TimeSpan.FromMinutes(1));
            Assert.False(Log.TryParseLine("T1\thello", out _, out _, out _));

            var last = Log.OutputProvider.GetLogHistory(2).ToList();
            Assert.Equal(2, last.Count);
            Assert.EndsWith("T3\tERROR\tbad", last[0]);
            Assert.EndsWith("T3\tERROR\tSystem.Exception: boom", last[1]);
        }

        [Fact]
        public void SharedLocationIsCreatedAndBytesOverwriteTheFile()
        {
            var company = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SydeRexTest");
            if (Directory.Exists(company)) Directory.Delete(company, true);
            var location = DataLocation.GetSharedDataLocation(GetType().Assembly, "SydeRexTest");
            Assert.Equal(Path.Combine(company, "SydeRex.Tests"), location.FullName);
            Assert.True(Directory.Exists(location.FullName));

            var file = Path.Combine(location.FullName, "bytes.bin");
            // The second write replaces the file instead of appending, and a path under a missing
            // folder returns false rather than throwing.
            Assert.True(DataLocation.ByteArrayToFile(file, new byte[] { 1, 2, 3 }));
            Assert.True(DataLocation.ByteArrayToFile(file, new byte[] { 9 }));
            Assert.Equal(new byte[] { 9 }, File.ReadAllBytes(file));
            Assert.False(DataLocation.ByteArrayToFile(Path.Combine(location.FullName, "missing", "x.bin"), new byte[] { 1 }));
            Directory.Delete(company, true);
        }
    }
}
