using System.Windows;
using System.Windows.Input;

namespace BPMinus
{
    /// <summary>
    /// Interaction logic for KeyboardShortcutsView.xaml
    /// </summary>
    public partial class KeyboardShortcutsView : ViewBase
    {
        /// <summary>
        /// Lists each key mapping of the user settings as its keys and the command's text, for
        /// example "Control+Left: Small Skip Backward".
        /// </summary>
        public KeyboardShortcutsView()
        {
            InitializeComponent();

            foreach (KeyMapping mapping in ApplicationManager.PreferencesManager.UserSettings.KeyMappings)
            {
                string keys = mapping.ModifierKeys == ModifierKeys.None
                    ? mapping.Key.ToString()
                    : string.Format("{0}+{1}", mapping.ModifierKeys, mapping.Key);
                ShortcutsListBox.Items.Add(string.Format("{0}: {1}", keys, mapping.Command.Text));
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
