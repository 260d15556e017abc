using System.Windows;

namespace BPMinus
{
	/// <summary>
	/// Interaction logic for OptionsView.xaml
	/// </summary>
	public partial class OptionsView : ViewBase
	{
		private string theme;
		private bool autoUpdate;
		private bool updateToTestVersions;
		private bool monoMix;
		private SaveFormat saveFormat;

		/// <summary>
		/// Initializes a new instance of the <see cref="OptionsView"/> class.
		/// </summary>
		public OptionsView()
		{
			InitializeComponent();

			// Settings are copied into fields so Defaults and Cancel can change the view without
			// touching the stored settings until OK.
			autoUpdate = userSettings.CheckForUpdates;
			updateToTestVersions = userSettings.UpdateToTestVersions;
			monoMix = userSettings.MonoMix;
			theme = userSettings.Theme;
			saveFormat = userSettings.SaveFormat;

			RefreshSettingsView();
		}

		/// <summary>
		/// User settings
		/// </summary>
		private UserSettings userSettings = ApplicationManager.PreferencesManager.UserSettings;

		/// <summary>
		/// Refreshes the controls present on the settings view
		/// </summary>
		private void RefreshSettingsView()
		{
			AutoUpdateCheckBox.IsChecked = autoUpdate;
			TestVersionCheckBox.IsChecked = updateToTestVersions;
			MonoMixCheckBox.IsChecked = monoMix;

			switch (theme)
			{
				case "Element Ice":
					ThemeComboBox.SelectedIndex = 0;
					break;
				case "Element Sanguine":
					ThemeComboBox.SelectedIndex = 1;
					break;
				case "Midnight Blues":
					ThemeComboBox.SelectedIndex = 2;
					break;
				default:
					// An unrecognised theme name shows the first entry; pressing OK then saves
					// that entry.
					ThemeComboBox.SelectedIndex = 0;
					break;
			}

			switch (saveFormat)
			{
				case SaveFormat.Wav:
					SaveFormatComboBox.SelectedIndex = 0;
					break;

				case SaveFormat.Mp3:
					SaveFormatComboBox.SelectedIndex = 1;
					break;

				case SaveFormat.Aac:
					SaveFormatComboBox.SelectedIndex = 2;
					break;

				default:
					// The combo box indices match the SaveFormat values 0 to 2, which the OK
					// handler relies on when it casts the index back.
					SaveFormatComboBox.SelectedIndex = 0;
					break;
			}
		}

		/// <summary>
		/// Saves changes on OK button click
		/// </summary>
		/// <param name="sender">Not used</param>
		/// <param name="e">Not used</param>
		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			// Save user settings
			userSettings.CheckForUpdates = (bool)AutoUpdateCheckBox.IsChecked;
			userSettings.UpdateToTestVersions = (bool)TestVersionCheckBox.IsChecked;
			userSettings.MonoMix = (bool)MonoMixCheckBox.IsChecked;
			// The theme is stored as the item's display text, so the text must match the names
			// recognised when refreshing.
			userSettings.Theme = ((System.Windows.Controls.ComboBoxItem)ThemeComboBox.SelectedItem).Content as string;
			// This cast assumes the item order WAV, MP3, AAC matches the enum numbering.
			userSettings.SaveFormat = (SaveFormat)SaveFormatComboBox.SelectedIndex;

			// Close the dialog
			DialogResult = true;
			Close();
		}

		/// <summary>
		/// Closes the dialog on cancel button click
		/// </summary>
		/// <param name="sender">Not used</param>
		/// <param name="e">Not used</param>
		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Resets to default settings values
		/// </summary>
		/// <param name="sender">Not used</param>
		/// <param name="e">Not used</param>
		private void DefaultsButton_Click(object sender, RoutedEventArgs e)
		{
			// Defaults only updates the controls; nothing is stored until OK.
			autoUpdate = true;
			updateToTestVersions = true;
			monoMix = false;
			saveFormat = SaveFormat.Wav;
			theme = "Midnight Blues";

			RefreshSettingsView();
		}
	}
}
