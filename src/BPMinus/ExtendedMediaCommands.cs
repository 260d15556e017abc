/*
 * Defines thirteen extra playback commands as static RoutedUICommand instances, each with its menu
 * text, its name and this class as owner type. Each instance is created once, so the handlers and
 * the menu items and keys that invoke a command must all refer to the same property. Routed
 * commands are matched by reference, not by name.
 */
using System.Windows.Input;

namespace BPMinus
{
    /// <summary>
    /// Playback commands beyond those of MediaCommands. PlaybackManager and MainView bind them;
    /// menu items show their Text.
    /// </summary>
    public static class ExtendedMediaCommands
    {
        /// <summary>
        /// No input gestures are given to these constructors, so any shortcut keys must be attached
        /// where the commands are used.
        /// </summary>
        public static RoutedUICommand RestartLoop { get; } = new RoutedUICommand("Restart Loop", "RestartLoop", typeof(ExtendedMediaCommands));

        public static RoutedUICommand ResetTrackSettings { get; } = new RoutedUICommand("Reset Track Settings", "ResetTrackSettings", typeof(ExtendedMediaCommands));

        /// <summary>
        /// The skips come in three sizes for each direction. This class sets no step lengths; those
        /// belong to whatever handles the commands.
        /// </summary>
        public static RoutedUICommand SmallSkipForward { get; } = new RoutedUICommand("Small Skip Forward", "SmallSkipForward", typeof(ExtendedMediaCommands));

        public static RoutedUICommand SmallSkipBackward { get; } = new RoutedUICommand("Small Skip Backward", "SmallSkipBackward", typeof(ExtendedMediaCommands));

        public static RoutedUICommand MediumSkipForward { get; } = new RoutedUICommand("Medium Skip Forward", "MediumSkipForward", typeof(ExtendedMediaCommands));

        public static RoutedUICommand MediumSkipBackward { get; } = new RoutedUICommand("Medium Skip Backward", "MediumSkipBackward", typeof(ExtendedMediaCommands));

        public static RoutedUICommand LargeSkipForward { get; } = new RoutedUICommand("Large Skip Forward", "LargeSkipForward", typeof(ExtendedMediaCommands));

        public static RoutedUICommand LargeSkipBackward { get; } = new RoutedUICommand("Large Skip Backward", "LargeSkipBackward", typeof(ExtendedMediaCommands));

        public static RoutedUICommand IncreaseTempo { get; } = new RoutedUICommand("Increase Tempo", "IncreaseTempo", typeof(ExtendedMediaCommands));

        public static RoutedUICommand DecreaseTempo { get; } = new RoutedUICommand("Decrease Tempo", "DecreaseTempo", typeof(ExtendedMediaCommands));

        public static RoutedUICommand IncreasePitch { get; } = new RoutedUICommand("Increase Pitch", "IncreasePitch", typeof(ExtendedMediaCommands));

        public static RoutedUICommand DecreasePitch { get; } = new RoutedUICommand("Decrease Pitch", "DecreasePitch", typeof(ExtendedMediaCommands));

        /// <summary>
        /// The text's trailing ellipsis is shown as is wherever the menu displays the command's
        /// Text.
        /// </summary>
        public static RoutedUICommand SaveLoop { get; } = new RoutedUICommand("Save Loop...", "SaveLoop", typeof(ExtendedMediaCommands));
    }
}
