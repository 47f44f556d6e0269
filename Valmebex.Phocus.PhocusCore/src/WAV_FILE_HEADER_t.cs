/*
 * Lays out a RIFF WAVE file header for marshalling, with each four-character ID marshalled as
 * single bytes (U1) rather than two-byte chars.
 */
using System.Runtime.InteropServices;


namespace Valmebex.Phocus.PhocusCore
{
    struct WAV_FILE_HEADER_t
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4, ArraySubType = UnmanagedType.U1)]
        public char[] ChunkID;

        public uint ChunkSize;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4, ArraySubType = UnmanagedType.U1)]
        public char[] Format;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4, ArraySubType = UnmanagedType.U1)]
        public char[] FormatSubchunkID;

        public uint FormatSubchunkSize;
        public ushort AudioFormat;
        public ushort NumChannels;
        public uint SampleRate;
        /// <summary>
        /// In WAV headers ByteRate equals SampleRate × NumChannels × BitsPerSample / 8, e.g. 5000
        /// Hz mono 16-bit gives 10000.
        /// </summary>
        public uint ByteRate;
        public ushort BlockAlign;
        public ushort BitsPerSample;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4, ArraySubType = UnmanagedType.U1)]
        public char[] WaveformSubchunkID;

        public uint WaveformSubchunkSize;
    };

}
