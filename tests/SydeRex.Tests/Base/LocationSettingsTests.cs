/*
 * Checks that an empty DB path falls back to the default folder ending in Valmebex/Enigma3, and
 * that a folder once set becomes the current path with audio beneath it.
 */
using System.IO;
using GeneralSettings;
using Xunit;

namespace SydeRex.Tests.Base
{
    public class LocationSettingsTests
    {
        [Fact]
        public void DataFolderIsTheDefaultUntilSetThenTheOneSet()
        {
            LocationSettings.SetDBPath("");
            Assert.Equal(LocationSettings.GetDefaultPath(), LocationSettings.GetCurrentPhocusDBPath());
            Assert.EndsWith(Path.Combine("Valmebex", "Enigma3"), LocationSettings.GetDefaultPath());

            var folder = Path.Combine(Path.GetTempPath(), "syderex-location");
            LocationSettings.SetDBPath(folder);
            Assert.Equal(folder, LocationSettings.GetCurrentPhocusDBPath());
            // The audio path is joined with '/', not Path.Combine.
            Assert.Equal(folder + "/Audio", LocationSettings.GetPhocusAudioPath());
        }
    }
}
