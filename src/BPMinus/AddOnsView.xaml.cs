using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Un4seen.Bass;

namespace BPMinus
{
    /// <summary>
    /// Interaction logic for AddOnsView.xaml
    /// </summary>
    public partial class AddOnsView : ViewBase
    {
        /// <summary>
        /// The two arrays are read as parallel: the same index selects a plug-in's path and its
        /// handle.
        /// </summary>
        private string[] addOnPaths;
        private int[] addOnHandles;

        public AddOnsView()
        {
            InitializeComponent();

            addOnPaths = ApplicationManager.PlaybackManager.GetAddOnNames();
            addOnHandles = ApplicationManager.PlaybackManager.GetAddOnHandles();

            // If any listed path is missing on disk, the dialog closes before filling the list or
            // selecting an entry.
            for (int i = 0; i < addOnPaths.Length; i++)
            {
                if (!File.Exists(addOnPaths[i]))
                {
                    Close();
                    return;
                }

                FileVersionInfo fvInfo = FileVersionInfo.GetVersionInfo(addOnPaths[i]);
                // The file name keeps each entry distinct, and names a plug-in with no description.
                AddItem(String.Format("{0} ({1})", fvInfo.FileDescription, Path.GetFileName(addOnPaths[i])));
            }

            AddOnsListBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Items with the same description appear once. Each description holds its plug-in's file
        /// name, so list positions stay in step with the path and handle arrays.
        /// </summary>
        private void AddItem(string description)
        {
            foreach (String item in AddOnsListBox.Items)
            {
                if (description.CompareTo(item) == 0)
                    return;
            }

            AddOnsListBox.Items.Add(description);
        }

        private void AddOnsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Guards against a list position with no matching path, and against -1 when nothing is
            // selected.
            if (AddOnsListBox.SelectedIndex < 0 || AddOnsListBox.SelectedIndex > addOnPaths.Length - 1)
                return;

            PathText.Text = addOnPaths[AddOnsListBox.SelectedIndex];

            FileVersionInfo fvInfo = FileVersionInfo.GetVersionInfo(addOnPaths[AddOnsListBox.SelectedIndex]);
            VersionText.Text = fvInfo.FileVersion;

            Un4seen.Bass.BASS_PLUGININFO pluginInfo = Un4seen.Bass.Bass.BASS_PluginGetInfo(addOnHandles[AddOnsListBox.SelectedIndex]);
            string exts = string.Empty;
            // Each format's extension string is separated from the previous one by a semicolon.
            foreach (Un4seen.Bass.BASS_PLUGINFORM pluginForm in pluginInfo.formats)
            {
                if (exts.Length > 0)
                    exts += ";";
                exts += pluginForm.exts;
            }
            FormatsText.Text = exts;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
