namespace BPMinus
{
	/// <summary>
	/// Represents a save format
	/// </summary>
	public enum SaveFormat
	{
		/// <summary>
		/// Values are used as combo box indices in the options dialog.
		/// </summary>
		Wav = 0,
		Mp3 = 1,
		Aac = 2
	}

	/// <summary>
	/// Represents a time stretch engine
	/// </summary>
	public enum TimeStretchEngine
	{
		RubberBand = 0,
		DiracLE = 1,
		SoundTouch = 2,
	}
}
