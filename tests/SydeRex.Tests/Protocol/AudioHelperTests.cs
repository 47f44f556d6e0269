/*
 * Gives SaveSoundFile metadata for 3 noise samples (12 bits, 8000 Hz) and 2 radio samples (16
 * bits, 4000 Hz) plus one hex sound line. It then reads the two WAV files written under
 * Audio/1A2B3C, checking their headers and samples. A line too short for the metadata must return
 * false, and finally removes the temp folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Valmebex.Phocus.PhocusCore;
using Valmebex.Phocus.PhocusCore.Commands.Audio;
using Xunit;

namespace SydeRex.Tests.Protocol
{
    public class AudioHelperTests
    {
        [Fact]
        public void SoundLineIsSavedAsNoiseAndRadioWavFiles()
        {
            var folder = Path.Combine(Path.GetTempPath(), "syderex-audio-" + Path.GetRandomFileName());
            var meta = new CorMeta("/");
            meta.Parse(new Dictionary<string, string> { { "NOISE SAMPLES", "3" }, { "RADIO SAMPLES", "2" }, { "NOISE RATE", "8000" },
                { "NOISE BITS", "12" }, { "RADIO RATE", "4000" }, { "RADIO BITS", "16" } }, true);
            try
            {
                // The payload after '!' is five 16-bit hex words: 0001, FFFF and 07FF for noise,
                // 8000 and 7FFF for radio. The asserts below expect each 12-bit noise value moved
                // up four bits: 1→16, FFF (−1)→−16, 7FF→32752.
                Assert.True(AudioHelper.SaveSoundFile("1A2B3C", "1 a.wav", "radio_1 a.wav", "!0001FFFF07FF80007FFF\r", folder, meta));

                using (var r = new BinaryReader(File.OpenRead(Path.Combine(folder, "Audio", "1A2B3C", "1 a.wav"))))
                {
                    Assert.Equal("RIFF", Encoding.ASCII.GetString(r.ReadBytes(4)));
                    // The RIFF size is the file length minus 8: a 44-byte header plus 6 data bytes
                    // makes 50, and 50 − 8 = 42.
                    Assert.Equal(42u, r.ReadUInt32());
                    Assert.Equal("WAVEfmt ", Encoding.ASCII.GetString(r.ReadBytes(8)));
                    // The fmt chunk has size 16, then PCM format 1 and 1 channel read as 0x10001,
                    // then rate 8000 and byte rate 16000 (8000 × 2). The last value, 0x100002, is
                    // block align 2 with 16 bits per sample, so the 12-bit noise is written as
                    // 16-bit.
                    Assert.Equal(new uint[] { 16, 0x10001, 8000, 16000, 0x100002 },
                        new[] { r.ReadUInt32(), r.ReadUInt32(), r.ReadUInt32(), r.ReadUInt32(), r.ReadUInt32() });
                    Assert.Equal("data", Encoding.ASCII.GetString(r.ReadBytes(4)));
                    // 3 samples × 2 bytes.
                    Assert.Equal(6u, r.ReadUInt32());
                    Assert.Equal(new short[] { 16, -16, 32752 }, new[] { r.ReadInt16(), r.ReadInt16(), r.ReadInt16() });
                    Assert.Equal(r.BaseStream.Length, r.BaseStream.Position);
                }
                var radio = File.ReadAllBytes(Path.Combine(folder, "Audio", "1A2B3C", "radio_1 a.wav"));
                // 44 header bytes plus 2 samples × 2 bytes; offset 24 holds the sample rate and
                // the samples start at 44.
                Assert.Equal(48, radio.Length);
                Assert.Equal(4000, System.BitConverter.ToInt32(radio, 24));
                Assert.Equal(new short[] { -32768, 32767 }, new[] { System.BitConverter.ToInt16(radio, 44), System.BitConverter.ToInt16(radio, 46) });

                // "!0001" carries a single word, short of the five samples the metadata asks for,
                // and the call returns false.
                Assert.False(AudioHelper.SaveSoundFile("1A2B3C", "2.wav", "radio_2.wav", "!0001", folder, meta));
            }
            finally
            {
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }
    }
}
