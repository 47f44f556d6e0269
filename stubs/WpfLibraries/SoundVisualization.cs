// Stands in for WPFSoundVisualizationLib (outside WPF library): the player interfaces AudioEngine implements.
using System;
using System.ComponentModel;

namespace WPFSoundVisualizationLib
{
    public interface ISoundPlayer : INotifyPropertyChanged
    {
        bool IsPlaying { get; }
    }

    public interface IWaveformPlayer : ISoundPlayer
    {
        double ChannelPosition { get; set; }
        double ChannelLength { get; }
        float[] WaveformData { get; }
        TimeSpan SelectionBegin { get; set; }
        TimeSpan SelectionEnd { get; set; }
    }

    public enum FFTDataSize
    {
        FFT256 = 256
    }
}
