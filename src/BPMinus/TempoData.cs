namespace BPMinus
{
    /// <summary>
    /// Holds the detected tempo of the playing track and the tempo it plays at
    /// </summary>
    public class TempoData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TempoData"/> class for a track whose tempo is
        /// not known.
        /// </summary>
        public TempoData()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TempoData"/> class.
        /// </summary>
        /// <param name="originalTempo">The detected tempo in BPM</param>
        /// <param name="modifiedTempo">The tempo in BPM at the track's playback speed</param>
        /// <param name="tempoAvailable">Whether a tempo was detected</param>
        public TempoData(double originalTempo, double modifiedTempo, bool tempoAvailable)
        {
            OriginalTempo = originalTempo;
            ModifiedTempo = modifiedTempo;
            TempoAvailable = tempoAvailable;
        }

        #region Properties

        /// <summary>
        /// Gets the detected tempo in BPM
        /// </summary>
        public double OriginalTempo { get; protected set; }

        /// <summary>
        /// Gets the tempo in BPM at the track's playback speed
        /// </summary>
        public double ModifiedTempo { get; protected set; }

        /// <summary>
        /// Gets whether a tempo was detected
        /// </summary>
        public bool TempoAvailable { get; protected set; }

        #endregion
    }
}
