/*
 * A user control that shows a version label. Its VersionText dependency property passes through a
 * coercion hook, and on change the new string is copied into VersionTextBlock. Static callbacks
 * forward to virtual instance methods, so a subclass can override the coercion or the display.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace BPMinus {
    /// <summary>
    /// Interaction logic for ChangelogVersionItem.xaml
    /// </summary>
    public partial class ChangelogVersionItem : UserControl {
        public ChangelogVersionItem() {
            this.InitializeComponent();
        }

        /// <summary>
        /// The default is an empty string. The changed callback fires only when the value differs,
        /// so the text block is left alone until a different string is set.
        /// </summary>
        public static readonly DependencyProperty VersionTextProperty = DependencyProperty.Register(
            "VersionText", typeof (string), typeof (ChangelogVersionItem), new UIPropertyMetadata(string.Empty, OnVersionTextChanged, OnCoerceVersionText));

        public string VersionText {
            get { return (string) GetValue(VersionTextProperty); }
            set { SetValue(VersionTextProperty, value); }
        }

        private static object OnCoerceVersionText(DependencyObject o, object value) {
            ChangelogVersionItem changelogversionitem = o as ChangelogVersionItem;
            if (changelogversionitem != null)
                return changelogversionitem.OnCoerceVersionText((string)value);
            else return value;
        }

        private static void OnVersionTextChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            ChangelogVersionItem changelogversionitem = o as ChangelogVersionItem;
            if (changelogversionitem != null)
                changelogversionitem.OnVersionTextChanged((string)e.OldValue, (string)e.NewValue);
        }
        /// <summary>
        /// The base coercion returns the value unchanged.
        /// </summary>
        protected virtual string OnCoerceVersionText(string value) {
            return value;
        }

        protected virtual void OnVersionTextChanged(string oldValue, string newValue) {
            // This runs after coercion, so newValue is the coerced string.
            VersionTextBlock.Text = newValue;
        }
    }
}
