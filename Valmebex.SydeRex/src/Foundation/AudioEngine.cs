/*
 * Plays one WAV file through a WaveOut device and builds a compressed waveform of it on a
 * background worker, all through one lazily created shared instance. OpenFile releases any earlier
 * device and stream, opens the file as the active stream, wraps it in a 32-bit channel for the
 * device, and starts waveform generation. While playing, a dispatcher timer copies the stream
 * position into ChannelPosition; writing ChannelPosition from outside seeks instead. A sample
 * handler jumps back to SelectionBegin once playback passes SelectionEnd, looping the selection,
 * and Play, Pause and Stop move the bound CanPlay, CanPause and CanStop flags.
 */
using NAudio.Wave;
using Valmebex.MVVM;
using Sample_NAudio;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Valmebex.Utilities;
using WPFSoundVisualizationLib;

namespace Valmebex.SydeRex.Foundation
{
    public class AudioEngine : ViewModelBase,
        IWaveformPlayer, ISoundPlayer
    {
        private static AudioEngine instance = null;
        /// <summary>
        /// Created on first access; the constructor is private, so every caller shares this one
        /// engine with its device, stream and worker.
        /// </summary>
        public static AudioEngine Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new AudioEngine();
                }
                return instance;
            }
        }
        /// <summary>
        /// Ticks every 50 ms at ApplicationIdle priority, so position updates reach the UI about
        /// twenty times a second without competing with input and rendering; IsPlaying switches it
        /// on and off.
        /// </summary>
        private readonly DispatcherTimer positionTimer = new DispatcherTimer(DispatcherPriority.ApplicationIdle);
        /// <summary>
        /// Builds waveform data off the UI thread; cancellation support lets GenerateWaveformData
        /// abandon a running file and restart with a newer one.
        /// </summary>
        private readonly BackgroundWorker waveformGenerateWorker = new BackgroundWorker();

        /// <summary>
        /// Desired WaveOut latency in milliseconds, used with three buffers when OpenFile creates
        /// the device.
        /// </summary>
        private const int LATENCY = 300;
        /// <summary>
        /// True only while PositionTimer_Tick writes ChannelPosition, telling the setter that the
        /// value came from the stream and must not be written back as a seek.
        /// </summary>
        private bool m_InChannelTimerUpdate = false;

        /// <summary>
        /// Bounds of the looped stretch, read by inputStream_Sample on the audio path.
        /// </summary>
        private TimeSpan m_RepeatStart;
        private TimeSpan m_RepeatStop;

        /// <summary>
        /// Re-entry guards: a setter that raises PropertyChanged may lead a bound control to write
        /// the property again, and these flags turn that nested write into a no-op.
        /// </summary>
        private bool m_InRepeatSet = false;

        private bool m_InChannelSet = false;
        private bool m_IsPlaying = false;
        /// <summary>
        /// Length in seconds, taken from the played channel's TotalTime when a file opens.
        /// </summary>
        private double m_ChannelLength;
        private double m_ChannelPosition;

        private AudioEngine()
        {
            positionTimer.Interval = TimeSpan.FromMilliseconds(50);
            positionTimer.Tick += PositionTimer_Tick;

            waveformGenerateWorker.DoWork += waveformGenerateWorker_DoWork;
            waveformGenerateWorker.RunWorkerCompleted += waveformGenerateWorker_RunWorkerCompleted;
            waveformGenerateWorker.WorkerSupportsCancellation = true;
        }

        public double ChannelLength
        {
            get { return m_ChannelLength; }
            protected set
            {
                double old = m_ChannelLength;
                m_ChannelLength = value;
                if (old != m_ChannelLength) OnPropertyChanged(() => ChannelLength);
            }
        }

        public double ChannelPosition
        {
            get { return m_ChannelPosition; }
            set
            {
                if (!m_InChannelSet)
                {
                    m_InChannelSet = true;
                    double old = m_ChannelPosition;
                    // Clamps to 0..ChannelLength and then, unless the timer is the writer, seeks
                    // the active stream by mapping seconds to a byte offset. Example: on a 20 s
                    // stream of 3,528,000 bytes, setting 5 gives Position 5/20 × 3,528,000 =
                    // 882,000; with ChannelLength 20, setting 25 is first clamped to 20.
                    double val = Math.Max(0, Math.Min(value, ChannelLength));
                    if (!m_InChannelTimerUpdate && ActiveStream != null)
                    {
                        ActiveStream.Position = (long)((val / ActiveStream.TotalTime.TotalSeconds) * ActiveStream.Length);
                    }
                    m_ChannelPosition = val;
                    if (old != m_ChannelPosition) OnPropertyChanged(() => ChannelPosition);
                    m_InChannelSet = false;
                }
            }
        }

        public TimeSpan SelectionBegin
        {
            get { return m_RepeatStart; }
            set
            {
                if (!m_InRepeatSet)
                {
                    m_InRepeatSet = true;

                    TimeSpan old = m_RepeatStart;
                    m_RepeatStart = value;
                    if (old != m_RepeatStart) OnPropertyChanged(() => SelectionBegin);

                    m_InRepeatSet = false;
                }
            }
        }

        public TimeSpan SelectionEnd
        {
            get { return m_RepeatStop; }
            set
            {
                if (!m_InRepeatSet)
                {
                    m_InRepeatSet = true;

                    TimeSpan old = m_RepeatStop;
                    m_RepeatStop = value;
                    if (old != m_RepeatStop) OnPropertyChanged(() => SelectionEnd);

                    m_InRepeatSet = false;
                }
            }
        }

        /// <summary>
        /// Bytes read per block during waveform generation; the FFT256 member is cast to its
        /// integer value and sizes the read buffer.
        /// </summary>
        private readonly int fftDataSize = (int)FFTDataSize.FFT256;

        #region Waveform

        private float[] m_WaveformData = null;
        /// <summary>
        /// Holds the file to generate next when a request arrives while the worker is busy; the
        /// completion handler picks it up after the cancelled run ends.
        /// </summary>
        private string pendingWaveformPath = null;

        public float[] WaveformData
        {
            get { return m_WaveformData; }
            protected set
            {
                float[] old = m_WaveformData;
                m_WaveformData = value;
                if (old != m_WaveformData) OnPropertyChanged(() => WaveformData);
            }
        }

        /// <summary>
        /// Starts generation for path or, if the worker is already running, records path and asks
        /// the worker to cancel, after which the completion handler restarts it with the recorded
        /// path. When several requests arrive during one run, only the latest path survives.
        /// </summary>
        private void GenerateWaveformData(string path)
        {
            if (waveformGenerateWorker.IsBusy)
            {
                pendingWaveformPath = path;
                waveformGenerateWorker.CancelAsync();
                return;
            }

            if (!waveformGenerateWorker.IsBusy)
            {
                waveformGenerateWorker.RunWorkerAsync(
                    new WaveformGenerationParams(waveformCompressedPointCount, path)
                );
            }
        }

        /// <summary>
        /// Length of the compressed waveform array handed to the worker.
        /// </summary>
        const int waveformCompressedPointCount = 2000;
        /// <summary>
        /// Restarts generation only after a cancelled run, using pendingWaveformPath; a run that
        /// finishes normally leaves WaveformData as its last published array.
        /// </summary>
        void waveformGenerateWorker_RunWorkerCompleted(
            object sender, RunWorkerCompletedEventArgs e
        )
        {
            if (e.Error != null)
            {
                Log.Error("Waveform", e.Error);
            }
            if (e.Cancelled)
            {
                if (!waveformGenerateWorker.IsBusy)
                {
                    waveformGenerateWorker.RunWorkerAsync(
                        new WaveformGenerationParams(waveformCompressedPointCount, pendingWaveformPath)
                    );
                }
            }
        }
       
        /// <summary>
        /// Runs on the worker thread with its own reader, separate from the playback stream. Each
        /// block read through the 32-bit channel fires Sample events that feed waveformAggregator;
        /// afterwards the aggregator's left and right maxima update running peaks, which are stored
        /// as a left/right pair and reset each time the block count passes the next threshold.
        /// </summary>
        void waveformGenerateWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            WaveformGenerationParams waveformDataParams = (e.Argument as WaveformGenerationParams);
            WaveFileReader waveformFileStream = new WaveFileReader(waveformDataParams.Path);
            WaveChannel32 waveformInputStream = null;
            // the streams are closed even when the channel rejects the file or a read fails
            try
            {
                waveformInputStream = new WaveChannel32(waveformFileStream);

                waveformInputStream.Sample += waveStream_Sample;

                int frameLength = fftDataSize;
                // Block count scaled by two; it sets how far apart the thresholds below lie.
                int frameCount = (int)((double)waveformInputStream.Length /
                                (double)frameLength) * 2;

                byte[] readBuffer = new byte[frameLength];
                waveformAggregator = new SampleAggregator(frameLength);

                // Starting at float.MinValue makes the first block's maxima always replace these.
                float maxLeftPointLevel = float.MinValue;
                float maxRightPointLevel = float.MinValue;
                int currentPointIndex = 0;
                float[] waveformCompressedPoints = new float[waveformDataParams.Points];
            
                List<float> waveformData = new List<float>();
                List<int> waveMaxPointIndexes = new List<int>();
                // Thresholds grow evenly up to frameCount. Example: frameCount 4000 and 2000 points
                // give rounded thresholds 2, 4, 6, …, 4000.
                for (int i = 1; i <= waveformDataParams.Points; i++)
                {
                    waveMaxPointIndexes.Add((int)Math.Round(frameCount * ((double)i / (double)waveformDataParams.Points), 0));
                }

                int currentWorkerThreadLoop = 0;
                while (currentPointIndex * 2 < waveformDataParams.Points)
                {
                    waveformInputStream.Read(readBuffer, 0, readBuffer.Length);

                    waveformData.Add(waveformAggregator.LeftMaxVolume);
                    waveformData.Add(waveformAggregator.RightMaxVolume);

                    if (waveformAggregator.LeftMaxVolume > maxLeftPointLevel)
                        maxLeftPointLevel = waveformAggregator.LeftMaxVolume;
                    if (waveformAggregator.RightMaxVolume > maxRightPointLevel)
                        maxRightPointLevel = waveformAggregator.RightMaxVolume;

                    if (currentWorkerThreadLoop > waveMaxPointIndexes[currentPointIndex])
                    {
                        waveformCompressedPoints[(currentPointIndex * 2)] = maxLeftPointLevel;
                        waveformCompressedPoints[(currentPointIndex * 2) + 1] = maxRightPointLevel;
                        maxLeftPointLevel = float.MinValue;
                        maxRightPointLevel = float.MinValue;
                        currentPointIndex++;
                    }

                    // Every 3000 blocks, including the first, a copy of the partial array is published
                    // through the dispatcher so the view can draw progress while the worker keeps
                    // writing its own array.
                    if (currentWorkerThreadLoop % 3000 == 0)
                    {
                        float[] clonedData = (float[])waveformCompressedPoints.Clone();
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { WaveformData = clonedData; }));
                    }

                    // Checked once per block; after a cancel the partial array is still published
                    // below before the streams are closed.
                    if (waveformGenerateWorker.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }

                    currentWorkerThreadLoop++;
                }

                // Marshalled to the UI thread because WaveformData raises PropertyChanged for bound
                // controls.
                float[] finalClonedData = (float[])waveformCompressedPoints.Clone();
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { WaveformData = finalClonedData; }));
            }
            finally
            {
                if (waveformInputStream != null)
                {
                    waveformInputStream.Close();
                    waveformInputStream.Dispose();
                    waveformInputStream = null;
                }
                waveformFileStream.Close();
                waveformFileStream.Dispose();
                waveformFileStream = null;
            }
        }
        /// <summary>
        /// Argument passed from GenerateWaveformData to the worker: the output point count and the
        /// file path.
        /// </summary>
        private class WaveformGenerationParams
        {
            public WaveformGenerationParams(int points, string path)
            {
                Points = points;
                Path = path;
            }

            public int Points { get; protected set; }
            public string Path { get; protected set; }
        }

        #endregion Waveform

        #region Playback

        /// <summary>
        /// The disposed flag makes later calls do nothing; stream cleanup runs only when disposing
        /// is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    StopAndCloseStream();
                }
                disposed = true;
            }
        }
        private bool disposed = false;

        private WaveOut waveOutDevice = null;
        private WaveChannel32 inputStream = null;
        /// <summary>
        /// Shared by waveStream_Sample and the worker loop, and replaced with a new instance at the
        /// start of each generation run.
        /// </summary>
        private SampleAggregator waveformAggregator;

        #region BoundProperties

        /// <summary>
        /// CanPlay, CanPause and CanStop are set by Play, Pause, Stop and OpenFile and raise
        /// PropertyChanged only on change; Play and Pause also check them as guards.
        /// </summary>
        bool m_CanPlay = false;
        public bool CanPlay
        {
            get { return m_CanPlay; }
            set
            {
                bool old = m_CanPlay;
                m_CanPlay = value;
                if (old != m_CanPlay) OnPropertyChanged(() => CanPlay);
            }
        }

        bool m_CanPause = false;
        public bool CanPause
        {
            get { return m_CanPause; }
            set
            {
                bool old = m_CanPause;
                m_CanPause = value;
                if (old != m_CanPause) OnPropertyChanged(() => CanPause);
            }
        }

        bool m_CanStop = false;
        public bool CanStop
        {
            get { return m_CanStop; }
            set
            {
                bool old = m_CanStop;
                m_CanStop = value;
                if (old != m_CanStop) OnPropertyChanged(() => CanStop);
            }
        }

        public bool IsPlaying
        {
            get { return m_IsPlaying; }
            protected set
            {
                bool old = m_IsPlaying;
                m_IsPlaying = value;
                if (old != m_IsPlaying) OnPropertyChanged(() => IsPlaying);
                // Position polling runs only while playing, so a paused or stopped engine keeps
                // its last ChannelPosition.
                positionTimer.IsEnabled = value;
            }
        }

        WaveStream m_ActiveStream = null;
        public WaveStream ActiveStream
        {
            get { return m_ActiveStream; }
            protected set
            {
                WaveStream old = m_ActiveStream;
                m_ActiveStream = value;
                if (old != m_ActiveStream) OnPropertyChanged(() => ActiveStream);
            }
        }
        #endregion BoundProperties

        /// <summary>
        /// Runs for each sample pair the device pulls from the played channel. When the selection
        /// lasts at least repeatThreshold and the stream has passed the end byte, it seeks back to
        /// the start byte. Example: on a 20 s, 3,528,000-byte stream, a 2 s to 4 s selection maps
        /// to 352,800 and 705,600; a 150 ms selection is ignored.
        /// </summary>
        private void inputStream_Sample(object sender, SampleEventArgs e)
        {
            long startPosition = (long)((SelectionBegin.TotalSeconds / ActiveStream.TotalTime.TotalSeconds) * ActiveStream.Length);
            long endPosition = (long)((SelectionEnd.TotalSeconds / ActiveStream.TotalTime.TotalSeconds) * ActiveStream.Length);


            if (SelectionEnd - SelectionBegin >= TimeSpan.FromMilliseconds(repeatThreshold) &&
                ActiveStream.Position >= endPosition)
            {
                ActiveStream.Position = startPosition;
            }
        }

        /// <summary>
        /// Feeds each sample pair of the waveform reader into the aggregator, whose maxima the
        /// worker reads after every block.
        /// </summary>
        void waveStream_Sample(object sender, SampleEventArgs e)
        {
            waveformAggregator.Add(e.Left, e.Right);             
        }

        /// <summary>
        /// Shortest selection, in milliseconds, that inputStream_Sample will loop.
        /// </summary>
        const int repeatThreshold = 200;
        /// <summary>
        /// Converts the byte position to seconds with m_InChannelTimerUpdate set so the setter does
        /// not seek; at the end of the stream, Stop rewinds it and clears the selection.
        /// </summary>
        void PositionTimer_Tick(object sender, EventArgs e)
        {
            m_InChannelTimerUpdate = true;
            ChannelPosition = ((double)ActiveStream.Position /
                (double)ActiveStream.Length) * ActiveStream.TotalTime.TotalSeconds;
            m_InChannelTimerUpdate = false;
            if (ActiveStream.Position == ActiveStream.Length)
            {
                Stop();
            }
        }

        /// <summary>
        /// Stops the device before closing the channel and file reader so the device is not left
        /// reading a closed stream, then disposes the device and clears WaveformData to a
        /// one-element array. Any exception from that dispatcher call is swallowed.
        /// </summary>
        private void StopAndCloseStream()
        {
            if (waveOutDevice != null)
                waveOutDevice.Stop();

            if (ActiveStream != null)
            {
                inputStream.Close();
                inputStream = null;

                ActiveStream.Close();
                ActiveStream = null;
            }
            if (waveOutDevice != null)
            {
                waveOutDevice.Dispose();
                waveOutDevice = null;
            }
            try
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { WaveformData = new float[1]; }));
                OnPropertyChanged(() => WaveformData);
            }
            catch { }
        }

        /// <summary>
        /// Leaves the device and stream open so Play can resume; with a stream open it also clears
        /// the selection and sets ChannelPosition to 0, which seeks the stream back to its start.
        /// </summary>
        public void Stop()
        {
            if (waveOutDevice != null)
                waveOutDevice.Stop();

            IsPlaying = false;

            CanStop = false;
            CanPlay = true;
            CanPause = false;

            if (ActiveStream != null)
            {
                SelectionBegin = TimeSpan.Zero;
                SelectionEnd = TimeSpan.Zero;

                ChannelPosition = 0;
            }
        }

        public void Pause()
        {
            if (IsPlaying && CanPause)
            {
                // Pauses the device without moving the stream, so the next Play continues from the
                // same position.
                waveOutDevice.Pause();

                IsPlaying = false;

                CanPlay = true;
                CanPause = false;
            }
        }

        /// <summary>
        /// Has effect only after OpenFile has created and initialised the device, since that is
        /// where CanPlay becomes true.
        /// </summary>
        public void Play()
        {
            if (CanPlay)
            {
                waveOutDevice.Play();

                IsPlaying = true;

                CanPause = true;
                CanPlay = false;
                CanStop = true;
            }
        }

        /// <summary>
        /// Releases any earlier device and stream first. The finally block starts waveform
        /// generation even when opening for playback throws, because the return in the catch still
        /// passes through it; a missing file instead clears the waveform and leaves CanPlay false.
        /// </summary>
        public void OpenFile(string path)
        {
            StopAndReset();

            if (File.Exists(path))
            {
                try
                {
                    waveOutDevice = new WaveOut()
                    {
                        DesiredLatency = LATENCY,
                        NumberOfBuffers = 3
                    };

                    ActiveStream = new WaveFileReader(path);
                    inputStream = new WaveChannel32(ActiveStream);

                    inputStream.Sample += inputStream_Sample;

                    // Init comes before ChannelLength and CanPlay, so if it throws the catch
                    // leaves the engine unplayable.
                    waveOutDevice.Init(inputStream);

                    ChannelLength = inputStream.TotalTime.TotalSeconds;

                    CanPlay = true;
                }
                catch
                {
                    if (inputStream != null)
                        inputStream.Close();
                    inputStream = null;

                    if (ActiveStream != null)
                        ActiveStream.Close();
                    ActiveStream = null;

                    CanPlay = false;

                    if (waveOutDevice != null)
                        waveOutDevice.Dispose();
                    waveOutDevice = null;
                    return;
                }
                finally
                {
                    GenerateWaveformData(path);
                }
            }
            else
            {
                CanPlay = false;
                ActiveStream = null;

                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { WaveformData = new float[1]; }));
                OnPropertyChanged(() => WaveformData);
            }
        }

        /// <summary>
        /// Stop resets flags and position while the stream still exists; then CanPlay is forced
        /// false and StopAndCloseStream releases the device and stream.
        /// </summary>
        public void StopAndReset()
        {
            Stop();

            CanPlay = false;

            StopAndCloseStream();
        }

        #endregion Playback
    }
}
