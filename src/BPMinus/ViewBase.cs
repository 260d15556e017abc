using System;
using System.Windows;
using System.Windows.Controls;

namespace BPMinus
{
    /// <summary>
    /// Base of the main view and of the dialog views. The views sit inside the main window
    /// (a dialog is shown over the main view by FadeInMessageBox), so this is a UserControl that
    /// carries the window-like members the views use.
    /// </summary>
    public class ViewBase : UserControl
    {
        public string Title { get; set; }

        public SizeToContent SizeToContent { get; set; }

        public ResizeMode ResizeMode { get; set; }

        public WindowStartupLocation WindowStartupLocation { get; set; }

        /// <summary>
        /// Stays null until the view sets it, so a view closed any other way reports no answer.
        /// </summary>
        public bool? DialogResult { get; set; }

        /// <summary>
        /// Raised when the view asks to be closed; whoever shows the view hides it.
        /// </summary>
        public event EventHandler CloseRequested;

        public void Close()
        {
            if (CloseRequested != null)
            {
                CloseRequested(this, EventArgs.Empty);
            }
        }
    }
}
