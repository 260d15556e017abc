// Stand-in for the WPFSoundVisualizationLib control library, which no package registry serves
// here: a plain text box that edits a time as hh:mm:ss.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WPFSoundVisualizationLib
{
    public enum TimeEditorField
    {
        Hours,
        Minutes,
        Seconds
    }

    /// <summary>
    /// Raised before a typed character changes a field; a handler that sets Handled has set the
    /// value itself, and the character is dropped.
    /// </summary>
    public class TimeEditorEventArgs : EventArgs
    {
        public TimeEditorEventArgs(TimeEditorField activeField)
        {
            ActiveField = activeField;
        }

        public TimeEditorField ActiveField { get; private set; }

        public bool Handled { get; set; }
    }

    public class TimeEditor : TextBox
    {
        private const string timeFormat = @"hh\:mm\:ss";

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(TimeSpan), typeof(TimeEditor),
            new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public TimeEditor()
        {
            Maximum = TimeSpan.MaxValue;
            ShowValue();
        }

        public event EventHandler<TimeEditorEventArgs> Editing;

        public TimeSpan Value
        {
            get { return (TimeSpan)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public TimeSpan Maximum { get; set; }

        private static void OnValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((TimeEditor)o).ShowValue();
        }

        private void ShowValue()
        {
            Text = Value.ToString(timeFormat, CultureInfo.InvariantCulture);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Characters 0-2 are the hours, 3-5 the minutes, the rest the seconds.
            TimeEditorField field = CaretIndex < 3 ? TimeEditorField.Hours
                : CaretIndex < 6 ? TimeEditorField.Minutes : TimeEditorField.Seconds;
            TimeEditorEventArgs args = new TimeEditorEventArgs(field);
            if (Editing != null)
            {
                Editing(this, args);
            }

            e.Handled = args.Handled;
            base.OnPreviewTextInput(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                CommitText();
            }

            base.OnKeyDown(e);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            CommitText();
            base.OnLostKeyboardFocus(e);
        }

        /// <summary>
        /// Takes the typed time, capped at Maximum; text that is no time shows the value again.
        /// </summary>
        private void CommitText()
        {
            TimeSpan typed;
            if (TimeSpan.TryParseExact(Text, timeFormat, CultureInfo.InvariantCulture, out typed))
            {
                Value = typed > Maximum ? Maximum : typed;
            }

            ShowValue();
        }
    }
}
