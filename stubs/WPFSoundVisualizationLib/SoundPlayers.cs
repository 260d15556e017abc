// Stand-in for the WPFSoundVisualizationLib control library, which no package registry serves
// here. It holds only the members the program uses, written from the program's calls.
using System;
using System.ComponentModel;

namespace WPFSoundVisualizationLib
{
    /// <summary>
    /// A player whose sound the spectrum analyzer shows.
    /// </summary>
    public interface ISpectrumPlayer : INotifyPropertyChanged
    {
        bool IsPlaying { get; }

        bool GetFFTData(float[] fftDataBuffer);

        int GetFFTFrequencyIndex(int frequency);
    }

    /// <summary>
    /// A player whose waveform, position and selection the waveform timeline shows.
    /// </summary>
    public interface IWaveformPlayer : INotifyPropertyChanged
    {
        double ChannelPosition { get; set; }

        double ChannelLength { get; }

        float[] WaveformData { get; }

        TimeSpan SelectionBegin { get; set; }

        TimeSpan SelectionEnd { get; set; }

        bool IsPlaying { get; }
    }
}
