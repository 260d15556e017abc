/*
 * Shows a message dialog with up to three buttons, set up from a MessageBoxButton choice. Each
 * button closes the window and reports the choice through DialogResult: true for OK or Yes, false
 * for No and null for Cancel.
 */
using System.Windows;
using System.Windows.Controls;

namespace BPMinus
{
	/// <summary>
	/// Interaction logic for MessageBoxView.xaml
	/// </summary>
	public partial class MessageBoxView : ViewBase
	{
		/// <summary>
		/// Single-button form of the dialog, equivalent to passing MessageBoxButton.OK.
		/// </summary>
		public MessageBoxView(string message)
		{
			this.InitializeComponent();
			ContentTextBlock.Text = message;
			SetButtons(MessageBoxButton.OK);
		}

		public MessageBoxView(string message, MessageBoxButton style)
		{
			this.InitializeComponent();
			ContentTextBlock.Text = message;
			SetButtons(style);
		}

		/// <summary>
		/// Maps the choice onto the three XAML buttons. In each handled case Button1 is the
		/// IsDefault (Enter) button. The IsCancel (Escape) button is Button1 for OK, Button2 for
		/// OKCancel and YesNo, and Button3 for YesNoCancel. Buttons that are not needed are
		/// collapsed.
		/// </summary>
		private void SetButtons(MessageBoxButton buttonChoice)
		{
			RoutedEventHandler OKEvent = new RoutedEventHandler((object sender, RoutedEventArgs e) =>
			{
				DialogResult = true;
				Close();
			});

			RoutedEventHandler CancelEvent = new RoutedEventHandler((object sender, RoutedEventArgs e) =>
			{
				// Cancel reports null, unlike No's false, so callers can tell the two apart.
				DialogResult = null;
				Close();
			});

			RoutedEventHandler YesEvent = new RoutedEventHandler((object sender, RoutedEventArgs e) =>
			{
				DialogResult = true;
				Close();
			});

			RoutedEventHandler NoEvent = new RoutedEventHandler((object sender, RoutedEventArgs e) =>
			{
				DialogResult = false;
				Close();
			});

			switch (buttonChoice)
			{
				case MessageBoxButton.OK:
					Button1.Content = "OK";
					Button1.Click += OKEvent;
					// With only one button, both Escape and Enter activate OK.
					Button1.IsCancel = true;
					Button1.IsDefault = true;
					Button1.Visibility = Visibility.Visible;
					Button2.Visibility = Visibility.Collapsed;
					Button3.Visibility = Visibility.Collapsed;
					break;
				case MessageBoxButton.OKCancel:
					Button1.Content = "OK";
					Button1.Click += OKEvent;
					Button1.IsDefault = true;
					Button1.Visibility = Visibility.Visible;
					Button2.Content = "Cancel";
					Button2.Click += CancelEvent;
					Button2.IsCancel = true;
					Button2.Visibility = Visibility.Visible;
					Button3.Visibility = Visibility.Collapsed;
					break;
				case MessageBoxButton.YesNo:
					Button1.Content = "Yes";
					Button1.Click += YesEvent;
					Button1.IsDefault = true;
					Button1.Visibility = Visibility.Visible;
					Button2.Content = "No";
					Button2.Click += NoEvent;
					Button2.IsCancel = true;
					Button2.Visibility = Visibility.Visible;
					Button3.Visibility = Visibility.Collapsed;
					break;
				case MessageBoxButton.YesNoCancel:
					Button1.Content = "Yes";
					Button1.Click += YesEvent;
					Button1.IsDefault = true;
					Button1.Visibility = Visibility.Visible;
					Button2.Content = "No";
					Button2.Click += NoEvent;
					Button2.Visibility = Visibility.Visible;
					Button3.Content = "Cancel";
					Button3.Click += CancelEvent;
					Button3.IsCancel = true;
					Button3.Visibility = Visibility.Visible;
					break;
				// Any other value wires no handlers and leaves the buttons as the XAML defines
				// them.
				default:
					break;
			}
		}
	}
}
