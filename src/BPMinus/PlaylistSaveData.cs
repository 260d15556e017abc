/*
 * Pairs a playlist collection with the path it is saved to, both fixed at construction.
 */
namespace BPMinus
{
    public class PlaylistSaveData
    {
        public PlaylistSaveData(PlaylistCollection playlists, string savePath)
        {
            Playlists = playlists;
            SavePath = savePath;
        }

        public PlaylistCollection Playlists { get; private set; }
        public string SavePath { get; private set; }
    }
}
