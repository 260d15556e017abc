using System.Collections.Generic;
using System.Windows;
using iTunesLib;

namespace BPMinus
{
    /// <summary>
    /// Interaction logic for ImportITunesView.xaml
    /// </summary>
    public partial class ImportITunesView : ViewBase
    {
        private readonly Dictionary<string, IITPlaylist> playlistCollection = new Dictionary<string, IITPlaylist>();

        /// <summary>
        /// Lists the names of the given playlists. Of several playlists with one name, the first
        /// is listed and imported.
        /// </summary>
        public ImportITunesView(IITPlaylistCollection playlists)
        {
            InitializeComponent();

            foreach (IITPlaylist playlist in playlists)
            {
                if (!playlistCollection.ContainsKey(playlist.Name))
                {
                    playlistCollection.Add(playlist.Name, playlist);
                    PlaylistsListBox.Items.Add(playlist.Name);
                }
            }
        }

        /// <summary>
        /// The iTunes playlists by name.
        /// </summary>
        public Dictionary<string, IITPlaylist> PlaylistCollection
        {
            get { return playlistCollection; }
        }

        /// <summary>
        /// The name picked with OK; null after Cancel, or after OK with nothing selected.
        /// </summary>
        public string SelectedPlaylist { get; private set; }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            SelectedPlaylist = PlaylistsListBox.SelectedItem as string;
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            SelectedPlaylist = null;
            DialogResult = false;
            Close();
        }
    }
}
