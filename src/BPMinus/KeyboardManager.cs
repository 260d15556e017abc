using System.Collections.Generic;
using System.Windows.Input;

namespace BPMinus
{
	/// <summary>
	/// Represents a manager of observed keyboard commands
	/// </summary>
	public class KeyboardManager
	{
		/// <summary>
		/// Holds the dictionary of key commands
		/// </summary>
		private readonly Dictionary<string, ICommand> keyCommands = new Dictionary<string, ICommand>();

		/// <summary>
		/// Initializes a new instance of the <see cref="KeyboardManager"/> class.
		/// </summary>
		public KeyboardManager()
		{
			// Setup default keyboard shortcuts
			AddKeyShortcut(Key.Space, ModifierKeys.None, MediaCommands.TogglePlayPause);
			// Several keys may map to one command, so Space and the media key both toggle
			// playback.
			AddKeyShortcut(Key.MediaPlayPause, ModifierKeys.None, MediaCommands.TogglePlayPause);

			AddKeyShortcut(Key.Play, ModifierKeys.None, MediaCommands.Play);

			AddKeyShortcut(Key.MediaStop, ModifierKeys.None, MediaCommands.Stop);
			AddKeyShortcut(Key.S, ModifierKeys.None, MediaCommands.Stop);

			AddKeyShortcut(Key.N, ModifierKeys.None, MediaCommands.NextTrack);
			AddKeyShortcut(Key.MediaNextTrack, ModifierKeys.None, MediaCommands.NextTrack);

			AddKeyShortcut(Key.P, ModifierKeys.None, MediaCommands.PreviousTrack);
			AddKeyShortcut(Key.MediaPreviousTrack, ModifierKeys.None, MediaCommands.PreviousTrack);

			AddKeyShortcut(Key.R, ModifierKeys.None, ExtendedMediaCommands.RestartLoop);
			AddKeyShortcut(Key.Escape, ModifierKeys.None, ExtendedMediaCommands.ResetTrackSettings);

			AddKeyShortcut(Key.Left, ModifierKeys.None, ExtendedMediaCommands.MediumSkipBackward);
			AddKeyShortcut(Key.Right, ModifierKeys.None, ExtendedMediaCommands.MediumSkipForward);
			// Control and Shift on the arrow keys select the small and large skip steps, while a
			// bare arrow selects the medium step.
			AddKeyShortcut(Key.Left, ModifierKeys.Control, ExtendedMediaCommands.SmallSkipBackward);
			AddKeyShortcut(Key.Right, ModifierKeys.Control, ExtendedMediaCommands.SmallSkipForward);
			AddKeyShortcut(Key.Left, ModifierKeys.Shift, ExtendedMediaCommands.LargeSkipBackward);
			AddKeyShortcut(Key.Right, ModifierKeys.Shift, ExtendedMediaCommands.LargeSkipForward);

			AddKeyShortcut(Key.OemPlus, ModifierKeys.None, ExtendedMediaCommands.IncreaseTempo);
			AddKeyShortcut(Key.OemMinus, ModifierKeys.None, ExtendedMediaCommands.DecreaseTempo);
			// Numeric keypad plus and minus mirror the main keyboard keys, so both layouts change
			// the tempo.
			AddKeyShortcut(Key.Add, ModifierKeys.None, ExtendedMediaCommands.IncreaseTempo);
			AddKeyShortcut(Key.Subtract, ModifierKeys.None, ExtendedMediaCommands.DecreaseTempo);
			// With Control held, the same plus and minus keys change the pitch instead of the
			// tempo.
			AddKeyShortcut(Key.OemPlus, ModifierKeys.Control, ExtendedMediaCommands.IncreasePitch);
			AddKeyShortcut(Key.OemMinus, ModifierKeys.Control, ExtendedMediaCommands.DecreasePitch);
			AddKeyShortcut(Key.Add, ModifierKeys.Control, ExtendedMediaCommands.IncreasePitch);
			AddKeyShortcut(Key.Subtract, ModifierKeys.Control, ExtendedMediaCommands.DecreasePitch);
		}

		/// <summary>
		/// Adds a key shortcut to the collection
		/// </summary>
		/// <param name="key">The key</param>
		/// <param name="modifiers">The alt/ctrl/shift/windows modifiers</param>
		/// <param name="command">The command to execute when key is pressed with modifiers</param>
		private void AddKeyShortcut(Key key, ModifierKeys modifiers, ICommand command)
		{
			string shortcutString = GetShortcutString(key, modifiers);

			// The first mapping for a shortcut wins; later duplicates are ignored rather than
			// replacing it.
			if (!keyCommands.ContainsKey(shortcutString))
			{
				keyCommands.Add(shortcutString, command);
			}
		}

		/// <summary>
		/// Gets a string representing the specified key and modifiers
		/// </summary>
		/// <param name="key">The key</param>
		/// <param name="modifiers">The alt/ctrl/shift/windows modifiers</param>
		/// <returns>A string that represents the specified key and modifiers</returns>
		private static string GetShortcutString(Key key, ModifierKeys modifiers)
		{
			string shortcutString = string.Empty;

			if (modifiers == ModifierKeys.None)
			{
				shortcutString = key.ToString();
			}
			else
			{
				// Modifiers format through the enum's ToString, so Control plus Left becomes
				// "Control+Left"; lookups rely on this matching the registration exactly.
				shortcutString = string.Format("{0}+{1}", modifiers, key);
			}

			return shortcutString;
		}

		/// <summary>
		/// Removes all commands from the dictionary
		/// </summary>
		public void ClearKeyCommands()
		{
			keyCommands.Clear();
		}

		/// <summary>
		/// Executes the command associated with the key and modifiers if it exists and is executable
		/// </summary>
		/// <param name="key">The pressed key</param>
		/// <param name="modifiers">The active keyboard modifiers</param>
		/// <returns>True if the key press was handled</returns>
		public bool KeyPressed(Key key, ModifierKeys modifiers)
		{
			// While shortcuts are suppressed, every key press reports unhandled so it reaches
			// other handlers.
			if (SuppressKeyboardShortcuts)
			{
				return false;
			}

			string shortcutString = GetShortcutString(key, modifiers);
			// A mapped command whose CanExecute is false also reports unhandled.
			if (keyCommands.ContainsKey(shortcutString) && keyCommands[shortcutString].CanExecute(null))
			{
				keyCommands[shortcutString].Execute(null);
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether keyboard shortcuts should be suppressed
		/// </summary>
		public bool SuppressKeyboardShortcuts { get; set; }
	}
}
