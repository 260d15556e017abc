/*
 * Defines the playlist RoutedUICommand instances for importing, adding and removing files and
 * creating and deleting playlists. Each is created once with its menu text and name, so handlers
 * and menu items must use these same instances.
 */
using System.Windows.Input;

namespace BPMinus
{
    /// <summary>
    /// Playlist commands that MainView binds; menu items show their Text.
    /// </summary>
    public static class PlaylistCommands
    {
        public static RoutedUICommand ImportFromITunes { get; } = new RoutedUICommand("Import from iTunes...", "ImportFromITunes", typeof(PlaylistCommands));

        public static RoutedUICommand AddItemsToPlaylist { get; } = new RoutedUICommand("Add Files...", "AddItemsToPlaylist", typeof(PlaylistCommands));

        public static RoutedUICommand RemoveItemsFromPlaylist { get; } = new RoutedUICommand("Remove Selected Items", "RemoveItemsFromPlaylist", typeof(PlaylistCommands));

        public static RoutedUICommand AddPlaylist { get; } = new RoutedUICommand("New Playlist", "AddPlaylist", typeof(PlaylistCommands));

        public static RoutedUICommand RemovePlaylist { get; } = new RoutedUICommand("Delete Playlist", "RemovePlaylist", typeof(PlaylistCommands));
    }
}
