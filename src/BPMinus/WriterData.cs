namespace BPMinus
{
	/// <summary>
	/// Holds data transferred to writer
	/// </summary>
	public class WriterData
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WriterData"/> class.
		/// </summary>
		/// <param name="outputPath">The location where the rendered audio should be saved to</param>
		/// <param name="stream">Original stream</param>
		/// <param name="processedStream">Processed stream</param>
		/// <param name="mixStream">Mix stream created from original and processed streams</param>
		/// <param name="startPosition">Region start position</param>
		/// <param name="endPosition">Region end position</param>
		/// <param name="saveFormat">Defined save format for audio file</param>
		/// <param name="saveEncoderPath">Path where to find encoder</param>
		public WriterData(string outputPath, int stream, int processedStream, int mixStream, long startPosition, long endPosition, SaveFormat saveFormat, string saveEncoderPath)
		{
			// Stream, processed stream and mix stream are integer handles, copied as-is; this
			// class does not open or free them.
			OutputPath = outputPath;
			Stream = stream;
			ProcessedStream = processedStream;
			MixStream = mixStream;
			// The start and end positions are longs, set once here like the other values, which
			// have no public setter.
			StartPosition = startPosition;
			EndPosition = endPosition;
			SaveFormat = saveFormat;
			// The encoder path is passed through unchecked; it may be null or empty.
			SaveEncoderPath = saveEncoderPath;
		}

		#region Properties

		/// <summary>
		/// Gets the location where the rendered audio should be saved to
		/// </summary>
		public string OutputPath { get; protected set; }

		/// <summary>
		/// Gets the original stream
		/// </summary>
		public int Stream { get; protected set; }

		/// <summary>
		/// Gets the processed stream
		/// </summary>
		public int ProcessedStream { get; protected set; }

		/// <summary>
		/// Gets the mix stream created from original and processed streams
		/// </summary>
		public int MixStream { get; protected set; }

		/// <summary>
		/// Gets the region start position
		/// </summary>
		public long StartPosition { get; protected set; }

		/// <summary>
		/// Gets the region end position
		/// </summary>
		public long EndPosition { get; protected set; }

		/// <summary>
		/// Gets the defined save format for audio file
		/// </summary>
		public SaveFormat SaveFormat { get; protected set; }

		/// <summary>
		/// Gets the path where to find encoder
		/// </summary>
		public string SaveEncoderPath { get; protected set; }

		#endregion
	}
}
