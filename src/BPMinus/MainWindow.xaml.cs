/*
 * Main player window that restores its saved size, position and state on startup and writes them
 * back, along with the playback volume, when it closes. The constructor initializes the
 * application manager before reading any preferences and loads the theme before building the XAML
 * tree. A window-procedure hook raises the window when a custom show message arrives. Keys go to
 * the keyboard manager first. Taskbar thumb buttons swap their icons as they are enabled or
 * disabled. Dropped files either become encoder executables in the app data folder or are added to
 * the active playlist.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Shell;
using Path = System.IO.Path;

namespace BPMinus
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Set by the constructor, so it holds the most recently constructed window.
		/// </summary>
		private static MainWindow instance;
		private readonly PlaylistManager playlistManager;

		public static MainWindow Instance
		{
			get { return instance; }
		}

		public MainWindow()
		{
			instance = this;
			ApplicationManager.Instance.Initialize();
			var userSettings = ApplicationManager.PreferencesManager.UserSettings;

			((App)Application.Current).LoadTheme(userSettings.Theme);

			InitializeComponent();

			// Built from two corners. For example, a left of 100 and a right of 900 give a width
			// of 800.
			var bounds = new Rect(
				new Point(userSettings.WindowLeft, userSettings.WindowTop),
				new Point(userSettings.WindowRight, userSettings.WindowBottom));

			// Saved bounds are used only when they are at least the XAML minimum size and smaller
			// than the virtual screen. Otherwise the XAML defaults stay. A saved width of 0, for
			// instance, fails the first test.
			if (bounds.Width >= MinWidth && bounds.Height >= MinHeight
				&& bounds.Width < SystemParameters.VirtualScreenWidth
				&& bounds.Height < SystemParameters.VirtualScreenHeight)
			{
				Top = bounds.Top;
				Left = bounds.Left;
				Width = bounds.Width;
				Height = bounds.Height;
			}

			// Maximizing after the bounds are set keeps the saved size as the restore size.
			if (userSettings.WindowState == WindowState.Maximized)
			{
				WindowState = WindowState.Maximized;
			}

			playlistManager = ApplicationManager.PlaylistManager;

			// A descriptor is needed to be notified when a thumb button's IsEnabled changes. The
			// handlers run only on later changes, not for the initial value.
			var enabledChanged = DependencyPropertyDescriptor.FromProperty(ThumbButtonInfo.IsEnabledProperty, typeof(ThumbButtonInfo));
			enabledChanged.AddValueChanged(ThumbNextButton, ThumbNextButtonEnabledChangedHandler);
			enabledChanged.AddValueChanged(ThumbPauseButton, ThumbPauseButtonEnabledChangedHandler);
			enabledChanged.AddValueChanged(ThumbPlayButton, ThumbPlayButtonEnabledChangedHandler);
			enabledChanged.AddValueChanged(ThumbPreviousButton, ThumbPreviousButtonEnabledChangedHandler);
			enabledChanged.AddValueChanged(ThumbStopButton, ThumbStopButtonEnabledChangedHandler);
		}

		/// <summary>
		/// RestoreBounds is saved rather than the current bounds, so a maximized window keeps its
		/// normal size for the next start.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing(e);

			var userSettings = ApplicationManager.PreferencesManager.UserSettings;

			userSettings.WindowState = WindowState;
			userSettings.WindowTop = RestoreBounds.Top;
			userSettings.WindowBottom = RestoreBounds.Bottom;
			userSettings.WindowLeft = RestoreBounds.Left;
			userSettings.WindowRight = RestoreBounds.Right;
			userSettings.Volume = ApplicationManager.PlaybackManager.Volume;

			ApplicationManager.PreferencesManager.SaveUserSettings();
			// Settings are saved before the application manager is disposed.
			ApplicationManager.Instance.Dispose();
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);

			// Hooked here because the window handle first exists at this point.
			var mainWindowSource = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);

			mainWindowSource.AddHook(WndProc);
		}

		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			if (msg == NativeMethods.WM_SHOWBPMINUS)
			{
				BringWindowToForeground();
			}

			// handled stays false, so every message, including this one, continues to default
			// processing.
			return IntPtr.Zero;
		}

		private void BringWindowToForeground()
		{
			if (WindowState == WindowState.Minimized)
			{
				WindowState = WindowState.Normal;
			}

			// Setting Topmost and clearing it again lifts the window above the others without
			// leaving it pinned on top.
			Topmost = true;
			Topmost = false;
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			// A key the keyboard manager handles is marked handled, so the focused control never
			// receives it. While a dialog is shown over the view, or a menu holds the focus, its keys
			// are its own.
			if (!mainView.FadeBoxProvider.IsVisible && !(Keyboard.FocusedElement is System.Windows.Controls.MenuItem) && ApplicationManager.KeyboardManager.KeyPressed(e.Key, e.KeyboardDevice.Modifiers))
			{
				e.Handled = true;
			}

			base.OnPreviewKeyDown(e);
		}

		/// <summary>
		/// Each thumb button handler chooses between the normal and the disabled icon folder, using
		/// the same file name in both.
		/// </summary>
		private void ThumbNextButtonEnabledChangedHandler(object sender, EventArgs e)
		{
			if (ThumbNextButton.IsEnabled)
			{
				ThumbNextButton.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BPMinus;component/Resources/TaskbarIcons/Image_Next_16x16.png"));
			}
			else
			{
				ThumbNextButton.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BPMinus;component/Resources/TaskbarIcons_Disabled/Image_Next_16x16.png"));
			}
		}

		private void ThumbPauseButtonEnabledChangedHandler(object sender, EventArgs e)
		{
			if (ThumbPauseButton.IsEnabled)
			{
				ThumbPauseButton.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BPMinus;component/Resources/TaskbarIcons/Image_Pause_16x16.png"));
			}
			else
			{
				ThumbPauseButton.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BPMinus;component/Resources/TaskbarIcons_Disabled/Image_Pause_16x16.png"));
			}
		}

		private void ThumbPlayButtonEnabledChangedHandler(object sender, EventArgs e)
		{
			if (ThumbPlayButton.IsEnabled)
			{
				ThumbPlayButton.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BPMinus;component/Resources/TaskbarIcons/Image_Play_16x16.png"));
			}
			else
			{
				ThumbPlayButton.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BPMinus;component/Resources/TaskbarIcons_Disabled/Image_Play_16x16.png"));
			}
		}

		private void ThumbPreviousButtonEnabledChangedHandler(object sender, EventArgs e)
		{
			if (ThumbPreviousButton.IsEnabled)
			{
				ThumbPreviousButton.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BPMinus;component/Resources/TaskbarIcons/Image_Previous_16x16.png"));
			}
			else
			{
				ThumbPreviousButton.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BPMinus;component/Resources/TaskbarIcons_Disabled/Image_Previous_16x16.png"));
			}
		}

		private void ThumbStopButtonEnabledChangedHandler(object sender, EventArgs e)
		{
			if (ThumbStopButton.IsEnabled)
			{
				ThumbStopButton.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BPMinus;component/Resources/TaskbarIcons/Image_Stop_16x16.png"));
			}
			else
			{
				ThumbStopButton.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BPMinus;component/Resources/TaskbarIcons_Disabled/Image_Stop_16x16.png"));
			}
		}

		private void mainWindow_Drop(object sender, DragEventArgs e)
		{
			// Null when the drag carries no file list, and then nothing happens.
			var items = e.Data.GetData(DataFormats.FileDrop, true) as string[];

			if (items != null)
			{
				if (items.Length == 1)
				{
					// Only a single dropped file ending in faac.exe or lame.exe, in any letter
					// case, is copied into the app data folder, overwriting an existing copy.
					// Encoders dropped together with other files go to the playlist like any other
					// file.
					if (items[0].ToLower().EndsWith("faac.exe") || items[0].ToLower().EndsWith("lame.exe"))
					{
						File.Copy(items[0], Path.Combine(ApplicationManager.AppDataFolder, Path.GetFileName(items[0])), true);
						return;
					}
				}

				playlistManager.AddFilesToActivePlaylist(items);
			}
		}
	}
}
