// Stand-in for the WPFSoundVisualizationLib control library, which no package registry serves
// here. The visualizers keep the player registered with them; they draw nothing.
using System.Windows.Controls;

namespace WPFSoundVisualizationLib
{
    public class SpectrumAnalyzer : Control
    {
        public ISpectrumPlayer SoundPlayer { get; private set; }

        public void RegisterSoundPlayer(ISpectrumPlayer soundPlayer)
        {
            SoundPlayer = soundPlayer;
        }
    }

    public class WaveformTimeline : Control
    {
        public IWaveformPlayer SoundPlayer { get; private set; }

        public void RegisterSoundPlayer(IWaveformPlayer soundPlayer)
        {
            SoundPlayer = soundPlayer;
        }
    }
}
