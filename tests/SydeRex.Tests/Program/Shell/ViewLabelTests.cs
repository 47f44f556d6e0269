/*
 * Finds the program's source folder by climbing one parent at a time from the test's base
 * directory. It then collects every distinct p:Resources.Name reference from all XAML files below
 * it and reads each name as a static property of Resources. Any name whose text is null or empty
 * fails the test.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Valmebex.SydeRex.Properties;
using Xunit;

namespace SydeRex.Tests.Program.Shell
{
    public class ViewLabelTests
    {
        // Every {x:Static p:Resources.…} that the program's views read has a text, so no label is blank.
        [Fact]
        public void EveryResourceTheViewsReadHasAText()
        {
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(folder.FullName, "Valmebex.SydeRex")))
                folder = folder.Parent;
            var keys = Directory.GetFiles(Path.Combine(folder.FullName, "Valmebex.SydeRex"), "*.xaml", SearchOption.AllDirectories)
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), @"p:Resources\.(\w+)").Cast<Match>().Select(m => m.Groups[1].Value))
                .Distinct().ToList();

            // An empty key list would pass Assert.Empty trivially, so one known key has to be
            // found first.
            Assert.Contains("sRemote", keys);
            // GetValue(null) reads the static property; the result is cast to string before the
            // empty check.
            var blank = keys.Where(k => string.IsNullOrEmpty((string)typeof(Resources).GetProperty(k).GetValue(null))).ToList();
            Assert.Empty(blank);
        }
    }
}
