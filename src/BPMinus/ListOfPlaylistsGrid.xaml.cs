using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace BPMinus
{
    /// <summary>
    /// Interaction logic for ListOfPlaylistsGrid.xaml: the playlists by name, and the active
    /// playlist's items.
    /// </summary>
    public partial class ListOfPlaylistsGrid : UserControl
    {
        private const string newPlaylistName = "New Playlist";

        private readonly PlaylistManager playlistManager;

        /// <summary>
        /// True while the active playlist's name is being typed.
        /// </summary>
        public static readonly DependencyProperty IsEditingPlaylistTitleProperty = DependencyProperty.Register("IsEditingPlaylistTitle", typeof(bool), typeof(ListOfPlaylistsGrid), new UIPropertyMetadata(false, new PropertyChangedCallback(OnIsEditingPlaylistTitleChanged)));

        private static void OnIsEditingPlaylistTitleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ListOfPlaylistsGrid listOfPlaylistsGrid = o as ListOfPlaylistsGrid;
            if (listOfPlaylistsGrid != null && listOfPlaylistsGrid.IsEditingPlaylistTitleChanged != null)
            {
                listOfPlaylistsGrid.IsEditingPlaylistTitleChanged(listOfPlaylistsGrid, e);
            }
        }

        /// <summary>
        /// Raised when editing a playlist name starts or ends.
        /// </summary>
        public event DependencyPropertyChangedEventHandler IsEditingPlaylistTitleChanged;

        public bool IsEditingPlaylistTitle
        {
            get
            {
                return (bool)GetValue(IsEditingPlaylistTitleProperty);
            }
            set
            {
                SetValue(IsEditingPlaylistTitleProperty, value);
            }
        }

        public ListOfPlaylistsGrid()
        {
            InitializeComponent();

            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            playlistManager = ApplicationManager.PlaylistManager;
            LayoutRoot.DataContext = playlistManager;

            // The manager reads the grid's own selection list when removing items, so it always
            // sees the current selection.
            playlistManager.SelectedItems = PlaylistItemsGrid.SelectedItems;
        }

        /// <summary>
        /// Adds a playlist, makes it active and starts editing its name.
        /// </summary>
        public void BeginEditOnNewPlaylist()
        {
            Playlist playlist = new Playlist { Name = newPlaylistName };
            playlistManager.Playlists.Add(playlist);
            playlistManager.ActivePlaylist = playlist;
            PlaylistsListBox.ScrollIntoView(playlist);
            IsEditingPlaylistTitle = true;
        }

        private void PlaylistsListBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click on a playlist selects it (the first click) and starts editing its name.
            IsEditingPlaylistTitle = true;
        }

        private void NameTextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TextBox nameTextBox = (TextBox)sender;
            if (nameTextBox.IsVisible)
            {
                // Focus is given once the input that started the edit, such as a menu closing and
                // restoring the previous focus, has been handled.
                Dispatcher.BeginInvoke(new Action(() =>
                    {
                        nameTextBox.Focus();
                        nameTextBox.SelectAll();
                    }), DispatcherPriority.Input);
            }
        }

        private void NameTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox nameTextBox = (TextBox)sender;
            switch (e.Key)
            {
                case Key.Enter:
                    EndEdit(nameTextBox, true);
                    e.Handled = true;
                    break;
                case Key.Escape:
                    EndEdit(nameTextBox, false);
                    e.Handled = true;
                    break;
            }
        }

        private void NameTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Clicking elsewhere keeps the typed name.
            if (IsEditingPlaylistTitle)
            {
                EndEdit((TextBox)sender, true);
            }
        }

        /// <summary>
        /// Ends editing a playlist name, writing the typed name to the playlist or putting the old
        /// one back in the text box.
        /// </summary>
        private void EndEdit(TextBox nameTextBox, bool keepName)
        {
            if (keepName)
            {
                nameTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
            else
            {
                nameTextBox.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            }

            IsEditingPlaylistTitle = false;
        }

        private void PlaylistItemsGridRow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            PlaylistItem item = ((DataGridRow)sender).Item as PlaylistItem;
            if (item != null)
            {
                ApplicationManager.PlaybackManager.PlayItem(item, playlistManager.ActivePlaylist);
            }
        }

        private void PlaylistItemsGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ApplicationManager.PlaybackManager.SelectedItem = PlaylistItemsGrid.SelectedItem as PlaylistItem;
        }

        /// <summary>
        /// Sorts the active playlist itself rather than the grid's view of it, so the new order
        /// is kept and saved. A column sorts ascending first and toggles on each click.
        /// </summary>
        private void PlaylistItemsGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            e.Handled = true;

            Playlist playlist = playlistManager.ActivePlaylist;
            if (playlist == null)
                return;

            ListSortDirection direction = e.Column.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;

            switch (e.Column.SortMemberPath)
            {
                case "Title":
                    playlist.Sort(item => item.Title, direction);
                    break;
                case "Artist":
                    playlist.Sort(item => item.Artist, direction);
                    break;
                case "Album":
                    playlist.Sort(item => item.Album, direction);
                    break;
                case "Time":
                    playlist.Sort(item => item.Time, direction);
                    break;
            }

            foreach (DataGridColumn column in PlaylistItemsGrid.Columns)
            {
                column.SortDirection = null;
            }

            e.Column.SortDirection = direction;
        }
    }
}
