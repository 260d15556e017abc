/*
 * Reads playlists from a locally installed iTunes through its COM interface and converts them into
 * the program's own Playlist objects. GetIsITunesAvailable checks a registry type-library entry
 * without starting anything. GetPlaylists creates the COM application object and has no error
 * handling of its own, so callers can check availability first. ConvertPlaylist then copies the
 * file-backed tracks of one returned playlist into a new Playlist.
 */
using System;
using Microsoft.Win32;
using iTunesLib;

namespace BPMinus
{
    public static class ITunesLoader
    {
        private const string iTunesTypeLibraryKey = @"TypeLib\{9E93C96F-CF0D-43F6-8BA8-B807A3370712}\1.d";

        public static bool GetIsITunesAvailable()
        {
            try
            {
                
                string version = null;
                // If the key is absent, OpenSubKey returns null and this throws, which the catch
                // turns into false. The opened key is closed once its value is read.
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(iTunesTypeLibraryKey))
                {
                    if (key.GetValueKind(null) == RegistryValueKind.String)
                    {
                        version = (string)key.GetValue(null);
                    }
                }

                // Only this exact registered description counts as available, and any other string
                // returns false.
                if (version == "iTunes 1.13 Type Library")
                {
                    return true;
                }

            }
            catch
            {
                return false;
            }
            return false;
        }

        public static IITPlaylistCollection GetPlaylists()
        {
            // The COM class is looked up by this fixed CLSID, created late-bound and then cast to
            // the iTunes application interface.
            Guid clsid = new Guid("DC0C2640-1415-4644-875C-6F4D769839BA");
            Type iTunesType = Type.GetTypeFromCLSID(clsid);
            iTunesApp iTunes = (iTunesApp)Activator.CreateInstance(iTunesType);

            // Only playlists from the library source are returned, not those of other sources.
            IITSource library = iTunes.LibrarySource;
            return library.Playlists;
        }

        public static Playlist ConvertPlaylist(IITPlaylist iTunesPlaylist)
        {
            Playlist playlist = new Playlist { Name = iTunesPlaylist.Name };

            foreach (IITTrack track in iTunesPlaylist.Tracks)
            {
                // Tracks of other kinds are skipped, and the cast below depends on this check.
                if (track.Kind == ITTrackKind.ITTrackKindFile)
                {
                    IITFileOrCDTrack fileTrack = (IITFileOrCDTrack)track;
                    PlaylistItem plItem = new PlaylistItem
                    {
                        Album = track.Album,
                        Artist = track.Artist,
                        FileLocation = fileTrack.Location,
                        FileModificationDate = fileTrack.ModificationDate,
                        Time = TimeSpan.FromSeconds(fileTrack.Duration),
                        Title = track.Name
                    };
                    playlist.Add(plItem);
                }
            }

            return playlist;
        }
    }
}
