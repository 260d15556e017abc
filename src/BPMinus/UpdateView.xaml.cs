/*
 * Runs the update window. It lists what is new in releases newer than the running version, and it
 * starts the download and install through the shared update manager. Setting Changelog rebuilds
 * the list through the dependency property's change callback. The constructor subscribes to the
 * manager's property changes and binds the progress bar and text to its download percentage. Those
 * property changes then switch the buttons from download to install and enable install once the
 * update is ready.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace BPMinus
{
	/// <summary>
	/// Interaction logic for UpdateView.xaml
	/// </summary>
	public partial class UpdateView
	{
		private readonly UpdateManager updateManager;
        /// <summary>
        /// Defaults to null, which shows an empty list. The change callback rebuilds the list, and
        /// the coerce callback passes the value through.
        /// </summary>
        public static readonly DependencyProperty ChangelogProperty = DependencyProperty.Register(
            "Changelog", typeof(Changelog), typeof(UpdateView), new UIPropertyMetadata(null, OnChangelogChanged, OnCoerceChangelog));

        /// <summary>
        /// Forwards to the instance virtual so a subclass can replace the value. For any object
        /// that is not an UpdateView, the value is kept as given.
        /// </summary>
        private static object OnCoerceChangelog(DependencyObject o, object value)
        {
            UpdateView updateView = o as UpdateView;
            if (updateView != null)
            {
                return updateView.OnCoerceChangelog((Changelog)value);
            }
            else
            {
                return value;
            }
        }

        private static void OnChangelogChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            UpdateView updateView = o as UpdateView;
            if (updateView != null)
            {
                updateView.OnChangelogChanged((Changelog)e.OldValue, (Changelog)e.NewValue);
            }
        }

        protected virtual Changelog OnCoerceChangelog(Changelog value)
        {
            return value;
        }

        /// <summary>
        /// Both arguments are ignored. The rebuild reads the Changelog property, which already
        /// returns newValue when this runs.
        /// </summary>
        protected virtual void OnChangelogChanged(Changelog oldValue, Changelog newValue)
        {
            PopulateChangelogListBox();
        }

        public Changelog Changelog
        {
            get { return (Changelog)GetValue(ChangelogProperty); }
            set { SetValue(ChangelogProperty, value); }
        }

		public UpdateView()
		{
			InitializeComponent();

			// In the designer the rest of the constructor is skipped, so no manager is fetched and
			// no bindings are made.
			if( DesignerProperties.GetIsInDesignMode( this ) )
				return;
			updateManager = ApplicationManager.UpdateManager;
			updateManager.PropertyChanged += updateManager_PropertyChanged;
			// The manager outlives the view, so a closed view stops following it.
			CloseRequested += delegate { updateManager.PropertyChanged -= updateManager_PropertyChanged; };
			UIHelper.Bind( updateManager, "DownloadPercent", DownloadProgressBar, RangeBase.ValueProperty, System.Windows.Data.BindingMode.OneWay );
			UIHelper.Bind( updateManager, "DownloadPercent", DownloadProgressText, TextBlock.TextProperty, @"0\%", System.Windows.Data.BindingMode.OneWay );
		}

		/// <summary>
		/// Reacts only when a flag turns true. A false IsDownloading or IsReadyToInstall leaves the
		/// controls as they were, so the window does not return to its pre-download layout.
		/// </summary>
		private void updateManager_PropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			switch( e.PropertyName )
			{
			case "IsDownloading" :
				if( updateManager.IsDownloading )
				{
					DownloadStatusGrid.Visibility = Visibility.Visible;
					DownloadButton.Visibility = Visibility.Collapsed;
					InstallButton.Visibility = Visibility.Visible;
					// From here on, the same button both cancels the download and closes the
					// window.
					CloseButton.Content = "Cancel";
				}
				break;
			case "IsReadyToInstall" :
				if( updateManager.IsReadyToInstall )
					InstallButton.IsEnabled = true;
				break;
			}
		}

		private void CloseButton_Click( object sender, RoutedEventArgs e )
		{
			// CancelDownload is called whether or not a download was ever started, so closing
			// before downloading still goes through it.
			updateManager.CancelDownload();
			Close();
		}

		private void DownloadButton_Click( object sender, RoutedEventArgs e )
		{
			updateManager.DownloadLatestVersion();
		}

		private void InstallButton_Click( object sender, RoutedEventArgs e )
		{
			updateManager.Install();
		}

        private void PopulateChangelogListBox()
        {
            // Cleared first so a new changelog replaces the list instead of appending to it, and no
            // changelog leaves it empty.
            ChangelogListBox.Items.Clear();
            if (Changelog == null)
                return;
            foreach (Release release in Changelog.Releases)
            {
                // A release is listed only if its version is above the running one. For example,
                // with 1.2.0 running, 1.3.0 is shown and 1.2.0 is not. Version.Parse throws on a
                // version string it cannot read, which stops the rebuild partway through.
                if (Version.Parse(release.Version) > updateManager.CurrentApplicationVersion)
                {
                    // new items are added, so add the header first and then the new stuff
                    ChangelogVersionItem versionItem = new ChangelogVersionItem();
                    // {1:d} formats the release date with the current culture's short date
                    // pattern.
                    versionItem.VersionText = string.Format("Version: {0} was released on {1:d}.", release.Version, release.ReleaseDate);
                    ChangelogListBox.Items.Add(versionItem);
                    // Within each release, features come first, then changes, then fixes, each
                    // tinted by its own brush resource. If the resource is missing,
                    // TryFindResource gives null and the item's brushes stay null.
                    foreach (string feature in release.Features)
                    {
                        ChangelogItem item = new ChangelogItem();
                        item.ChangeTypeText = "Feature: ";
                        item.ChangeTypeTextBrush = TryFindResource("FeatureBrush") as System.Windows.Media.Brush;
                        item.DotBrush = TryFindResource("FeatureBrush") as System.Windows.Media.Brush;
                        item.DescriptionText = feature;
                        ChangelogListBox.Items.Add(item);
                    }

                    foreach (string change in release.Changes)
                    {
                        ChangelogItem item = new ChangelogItem();
                        item.ChangeTypeText = "Change: ";
                        item.ChangeTypeTextBrush = TryFindResource("ChangeBrush") as System.Windows.Media.Brush;
                        item.DotBrush = TryFindResource("ChangeBrush") as System.Windows.Media.Brush;
                        item.DescriptionText = change;
                        ChangelogListBox.Items.Add(item);
                    }

                    foreach (string fix in release.Fixes)
                    {
                        ChangelogItem item = new ChangelogItem();
                        item.ChangeTypeText = "Fix: ";
                        item.ChangeTypeTextBrush = TryFindResource("FixBrush") as System.Windows.Media.Brush;
                        item.DotBrush = TryFindResource("FixBrush") as System.Windows.Media.Brush;
                        item.DescriptionText = fix;
                        ChangelogListBox.Items.Add(item);
                    }
                }
            }
        }
	}
}
