/*
 * Turns a hex sound line into two mono 16-bit WAV files. SaveSoundFile strips the line and checks
 * that it holds enough digits for both sample counts in meta. It then creates the logger's audio
 * folder and calls WriteWav twice on the same string: from sample 0 for the noise block, and from
 * sample NoiseSamples for the radio block. Any exception is logged and turned into false, so the
 * noise file may already exist when the radio file fails.
 */
using System;
using System.IO;
using Valmebex.Phocus.PhocusCore.Commands.Audio;
using Valmebex.Utilities;

namespace Valmebex.Phocus.PhocusCore
{
    public static class AudioHelper
    {
        private const string TAG = "AudioHelper";

        /// <summary>
        /// Writes the noise and radio recordings of a CORDUMP sound line as WAV files into [dataFolder]/Audio/[loggerIdHex].
        /// </summary>
        public static bool SaveSoundFile(string loggerIdHex, string noiseFileName, string radioFileName, string soundString, string dataFolder, CorMeta meta)
        {
            try
            {
                // The sound line: '!', then 4 hex digits per sample (a two's-complement 16-bit value of the given bit depth), noise samples first, then radio samples.
                string hex = soundString.Trim().TrimStart('!');
                // Each sample takes 4 hex digits, so 100 noise and 50 radio samples need at least
                // 600 characters; digits beyond that are ignored.
                if (hex.Length < (meta.NoiseSamples + meta.RadioSamples) * 4)
                {
                    return false;
                }
                string folder = Path.Combine(dataFolder, "Audio", loggerIdHex);
                Directory.CreateDirectory(folder);
                WriteWav(Path.Combine(folder, noiseFileName), hex, 0, meta.NoiseSamples, meta.NoiseRate, meta.NoiseDepth);
                WriteWav(Path.Combine(folder, radioFileName), hex, meta.NoiseSamples, meta.RadioSamples, meta.RadioRate, meta.RadioDepth);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
                return false;
            }
        }

        // Mono 16-bit PCM; samples of fewer bits are scaled up to 16.
        private static void WriteWav(string path, string hex, int first, int count, int rate, int depth)
        {
            // ChunkSize counts the 36 header bytes after the size field plus 2 bytes per sample,
            // so 100 samples give 236.
            var header = new WAV_FILE_HEADER_t
            {
                ChunkID = "RIFF".ToCharArray(),
                ChunkSize = (uint)(36 + count * 2),
                Format = "WAVE".ToCharArray(),
                FormatSubchunkID = "fmt ".ToCharArray(),
                FormatSubchunkSize = 16,
                AudioFormat = 1,
                NumChannels = 1,
                SampleRate = (uint)rate,
                ByteRate = (uint)rate * 2,
                BlockAlign = 2,
                BitsPerSample = 16,
                WaveformSubchunkID = "data".ToCharArray(),
                WaveformSubchunkSize = (uint)(count * 2)
            };
            // This is the left shift that makes a sample of the given depth fill 16 bits, with
            // depth clamped to 1..16. For depth 12 the shift is 4, and "0123" becomes 0x1230.
            int shift = 16 - Math.Max(1, Math.Min(16, depth));

            using (var writer = new BinaryWriter(File.Create(path)))
            {
                // The header goes out field by field in RIFF order; BinaryWriter writes the ASCII
                // char arrays one byte per char and the numbers little-endian.
                writer.Write(header.ChunkID);
                writer.Write(header.ChunkSize);
                writer.Write(header.Format);
                writer.Write(header.FormatSubchunkID);
                writer.Write(header.FormatSubchunkSize);
                writer.Write(header.AudioFormat);
                writer.Write(header.NumChannels);
                writer.Write(header.SampleRate);
                writer.Write(header.ByteRate);
                writer.Write(header.BlockAlign);
                writer.Write(header.BitsPerSample);
                writer.Write(header.WaveformSubchunkID);
                writer.Write(header.WaveformSubchunkSize);
                for (int i = first; i < first + count; i++)
                {
                    // Base-16 Convert.ToInt16 reads the 4 digits as two's complement, so "FFFF" is
                    // -1. The shift is done in int, and the cast back to short keeps the low 16
                    // bits.
                    writer.Write((short)(Convert.ToInt16(hex.Substring(i * 4, 4), 16) << shift));
                }
            }
        }
    }
}
