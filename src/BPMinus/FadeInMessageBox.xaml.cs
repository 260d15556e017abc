using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace BPMinus
{
    /// <summary>
    /// Shows dialog views over the main view on a dimmed backdrop. Views shown while another is up
    /// stack: the newest is shown, and closing it reveals the one beneath. The box is collapsed and
    /// lets clicks through while it holds no view.
    /// </summary>
    public partial class FadeInMessageBox : UserControl
    {
        public delegate void CloseCallback();

        /// <summary>
        /// The shown views with their callbacks, newest last.
        /// </summary>
        private readonly List<KeyValuePair<ViewBase, CloseCallback>> shownViews = new List<KeyValuePair<ViewBase, CloseCallback>>();

        public FadeInMessageBox()
        {
            InitializeComponent();
        }

        public void Show(ViewBase view)
        {
            Show(view, null);
        }

        /// <summary>
        /// Shows the view over the main view; the callback, if any, runs after the view has closed
        /// and been hidden.
        /// </summary>
        public void Show(ViewBase view, CloseCallback callback)
        {
            shownViews.Add(new KeyValuePair<ViewBase, CloseCallback>(view, callback));
            view.CloseRequested += view_CloseRequested;
            ShowNewestView();
            BeginAnimation(OpacityProperty, new DoubleAnimation(0.0, 1.0, TimeSpan.FromMilliseconds(200)));
        }

        /// <summary>
        /// Puts the newest remaining view in the box, or hides the box when none is left.
        /// </summary>
        private void ShowNewestView()
        {
            if (shownViews.Count == 0)
            {
                ViewPresenter.Content = null;
                Visibility = Visibility.Collapsed;
                IsHitTestVisible = false;
                return;
            }

            ViewBase view = shownViews[shownViews.Count - 1].Key;
            TitleText.Text = view.Title;
            TitleText.Visibility = String.IsNullOrEmpty(view.Title) ? Visibility.Collapsed : Visibility.Visible;
            ViewPresenter.Content = view;
            Visibility = Visibility.Visible;
            IsHitTestVisible = true;

            // Keyboard focus moves into the view once it is laid out, so its buttons answer keys.
            Dispatcher.BeginInvoke(new Action(() => view.MoveFocus(new TraversalRequest(FocusNavigationDirection.First))), DispatcherPriority.Loaded);
        }

        /// <summary>
        /// A view may close while others are shown over it (for example a save finishing beneath a
        /// message), so it is looked up wherever it sits in the stack.
        /// </summary>
        private void view_CloseRequested(object sender, EventArgs e)
        {
            int index = shownViews.FindIndex(entry => entry.Key == sender);
            if (index < 0)
            {
                return;
            }

            CloseCallback callback = shownViews[index].Value;
            shownViews.RemoveAt(index);
            ((ViewBase)sender).CloseRequested -= view_CloseRequested;
            ShowNewestView();

            if (callback != null)
            {
                callback();
            }
        }
    }
}
