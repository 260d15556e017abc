using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;

namespace BPMinus
{
    /// <summary>
    /// Holds the playlists and the active playlist, reads them at start and saves them on every
    /// change.
    /// </summary>
    public class PlaylistManager : INotifyPropertyChanged
    {
        /// <summary>
        /// The playlists file, in the app data folder.
        /// </summary>
        private const string playlistsFileName = "playlists.xml";

        /// <summary>
        /// The name of the playlist made when none could be read.
        /// </summary>
        private const string defaultPlaylistName = "My Playlist";

        private readonly PlaylistCollection playlists;

        private readonly string playlistsFilePath;

        /// <summary>
        /// Writes the playlists away from the UI thread, one save at a time.
        /// </summary>
        private readonly BackgroundWorker saveWorker = new BackgroundWorker();

        /// <summary>
        /// Set when a save is asked for while one is running, so the latest playlists are written
        /// once it has finished.
        /// </summary>
        private bool saveQueued;

        private Playlist activePlaylist;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlaylistManager"/> class and reads the
        /// saved playlists. Without a readable file it starts with one empty playlist.
        /// </summary>
        public PlaylistManager()
        {
            playlistsFilePath = Path.Combine(ApplicationManager.AppDataFolder, playlistsFileName);

            try
            {
                playlists = ReadPlaylists(playlistsFilePath);
            }
            catch (PlaylistReadException ex)
            {
                Trace.TraceError(String.Format("PlaylistReadException reading playlists: {0} {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : String.Empty));
            }

            if (playlists == null)
            {
                playlists = new PlaylistCollection { new Playlist { Name = defaultPlaylistName } };
            }

            playlists.SaveRequested += Playlists_SaveRequested;
            saveWorker.DoWork += SaveWorker_DoWork;
            saveWorker.RunWorkerCompleted += SaveWorker_RunWorkerCompleted;

            if (playlists.Count > 0)
            {
                ActivePlaylist = playlists[0];
            }
        }

        /// <summary>
        /// Will notify of property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Helper method to call registered PropertyChanged handlers.
        /// </summary>
        /// <param name="info">the name of the changed property.</param>
        private void NotifyPropertyChanged(String info)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public PlaylistCollection Playlists
        {
            get
            {
                return playlists;
            }
        }

        /// <summary>
        /// Gets or sets the playlist shown in the playlist grid, which new files are added to.
        /// </summary>
        public Playlist ActivePlaylist
        {
            get
            {
                return activePlaylist;
            }

            set
            {
                if (activePlaylist == value)
                {
                    return;
                }

                activePlaylist = value;

                NotifyPropertyChanged("ActivePlaylist");
            }
        }

        /// <summary>
        /// Gets or sets the items selected in the playlist grid; the grid hands over its own
        /// selection list.
        /// </summary>
        public IList SelectedItems { get; set; }

        /// <summary>
        /// Adds the files of a supported type to the active playlist, each with its details read
        /// from the file's tags. Other files are skipped.
        /// </summary>
        /// <param name="files">Full paths of the files.</param>
        public void AddFilesToActivePlaylist(string[] files)
        {
            if (ActivePlaylist == null)
            {
                return;
            }

            // The supported types are extensions with their dot, such as ".mp3".
            string[] fileTypes = ApplicationManager.PlaybackManager.GetFileTypes();

            foreach (string file in files)
            {
                if (fileTypes.Contains(Path.GetExtension(file), StringComparer.OrdinalIgnoreCase))
                {
                    PlaylistItem item = new PlaylistItem { FileLocation = file };
                    UpdatePlaylistTagData(item);
                    ActivePlaylist.Add(item);
                }
            }
        }

        /// <summary>
        /// Removes the items selected in the playlist grid from the active playlist.
        /// </summary>
        public void RemoveItemsFromActivePlaylist()
        {
            if (ActivePlaylist == null || SelectedItems == null)
            {
                return;
            }

            // The selection shrinks as items are removed, so it is copied first.
            foreach (PlaylistItem item in SelectedItems.OfType<PlaylistItem>().ToList())
            {
                ActivePlaylist.Remove(item);
            }
        }

        /// <summary>
        /// Removes the active playlist; the playlist in its place, or else the last one, becomes
        /// active.
        /// </summary>
        public void RemoveActivePlaylist()
        {
            if (ActivePlaylist == null)
            {
                return;
            }

            int index = Playlists.IndexOf(ActivePlaylist);
            Playlists.Remove(ActivePlaylist);
            ActivePlaylist = Playlists.Count > 0 ? Playlists[Math.Min(index, Playlists.Count - 1)] : null;
        }

        /// <summary>
        /// Writes a copy of the playlists to the playlists file on a background worker. A save
        /// asked for while one runs is made once that one has finished.
        /// </summary>
        public void SavePlaylists()
        {
            if (saveWorker.IsBusy)
            {
                saveQueued = true;
                return;
            }

            saveWorker.RunWorkerAsync(new PlaylistSaveData((PlaylistCollection)Playlists.Clone(), playlistsFilePath));
        }

        /// <summary>
        /// Reads the title, artist, album and length from the file's tags, unless the file has not
        /// changed since they were last read. A file without a title is shown by its name.
        /// </summary>
        /// <param name="playlistItem">The item to update.</param>
        public static void UpdatePlaylistTagData(PlaylistItem playlistItem)
        {
            try
            {
                // For a missing file this gives a fixed date in 1601, and the read below fails.
                DateTime modificationDate = File.GetLastWriteTime(playlistItem.FileLocation);
                if (modificationDate == playlistItem.FileModificationDate)
                {
                    return;
                }

                using (TagLib.File file = TagLib.File.Create(playlistItem.FileLocation))
                {
                    playlistItem.Title = file.Tag.Title;
                    playlistItem.Artist = file.Tag.FirstPerformer;
                    playlistItem.Album = file.Tag.Album;
                    playlistItem.Time = file.Properties.Duration;
                }

                playlistItem.FileModificationDate = modificationDate;
            }
            catch (ArgumentException aex)
            {
                Trace.TraceError(String.Format("ArgumentException while reading playlist item tags: {0}", aex.Message));
            }
            catch (IOException ioex)
            {
                Trace.TraceError(String.Format("IOException while reading playlist item tags: {0}", ioex.Message));
            }
            catch (UnauthorizedAccessException uaex)
            {
                Trace.TraceError(String.Format("UnauthorizedAccessException while reading playlist item tags: {0}", uaex.Message));
            }
            catch (TagLib.UnsupportedFormatException uex)
            {
                Trace.TraceError(String.Format("UnsupportedFormatException while reading playlist item tags: {0}", uex.Message));
            }
            catch (TagLib.CorruptFileException cfex)
            {
                Trace.TraceError(String.Format("CorruptFileException while reading playlist item tags: {0}", cfex.Message));
            }

            if (String.IsNullOrEmpty(playlistItem.Title))
            {
                playlistItem.Title = Path.GetFileNameWithoutExtension(playlistItem.FileLocation);
            }
        }

        /// <summary>
        /// Reads the playlists file.
        /// </summary>
        /// <param name="path">The playlists file.</param>
        /// <returns>The playlists, or null when there is no file.</returns>
        /// <exception cref="PlaylistReadException">The file cannot be opened or read.</exception>
        private static PlaylistCollection ReadPlaylists(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }

            try
            {
                using (XmlReader xmlReader = XmlReader.Create(path))
                {
                    return PlaylistCollection.ReadXMLElement(xmlReader);
                }
            }
            catch (IOException ex)
            {
                throw new PlaylistReadException("The playlists file could not be opened.", ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new PlaylistReadException("The playlists file could not be opened.", ex);
            }
        }

        /// <summary>
        /// Any change to the playlists may change what can be played, so listeners are told too.
        /// </summary>
        private void Playlists_SaveRequested(object sender, EventArgs e)
        {
            NotifyPropertyChanged("Playlists");
            SavePlaylists();
        }

        private void SaveWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            PlaylistSaveData saveData = (PlaylistSaveData)e.Argument;

            // The playlists are written to a new file that then takes the old one's place,
            // so a save cut off when the program ends leaves the last complete file.
            string newFilePath = saveData.SavePath + ".new";
            using (XmlWriter xmlWriter = XmlWriter.Create(newFilePath, new XmlWriterSettings { Indent = true }))
            {
                saveData.Playlists.WriteXMLElement(xmlWriter);
            }

            if (File.Exists(saveData.SavePath))
            {
                File.Replace(newFilePath, saveData.SavePath, null);
            }
            else
            {
                File.Move(newFilePath, saveData.SavePath);
            }
        }

        private void SaveWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An exception thrown while writing arrives here rather than on the worker thread.
            if (e.Error != null)
            {
                Trace.TraceError(String.Format("{0} saving playlists: {1}", e.Error.GetType().Name, e.Error.Message));
            }

            if (saveQueued)
            {
                saveQueued = false;
                SavePlaylists();
            }
        }
    }
}
