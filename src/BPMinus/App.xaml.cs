using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace BPMinus
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Held for the whole run so a second start of the program finds it taken.
        /// </summary>
        private Mutex singleInstanceMutex;

        /// <summary>
        /// A second start of the program asks the first one to come forward and ends before the
        /// main window is made.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            bool createdNew;
            singleInstanceMutex = new Mutex(true, "BPMinusSingleInstance", out createdNew);

            if (!createdNew)
            {
                NativeMethods.PostMessage(NativeMethods.HWND_BROADCAST, NativeMethods.WM_SHOWBPMINUS, IntPtr.Zero, IntPtr.Zero);
                // Shutdown would still let StartupUri make the main window, so the process ends here.
                Environment.Exit(0);
            }

            base.OnStartup(e);
        }

        /// <summary>
        /// Replaces the theme resources with those of the named theme. An unknown name loads
        /// Element Ice, the first theme the options offer.
        /// </summary>
        public void LoadTheme(string themeName)
        {
            string fileName;
            switch (themeName)
            {
                case "Element Sanguine":
                    fileName = "ElementSanguine.xaml";
                    break;
                case "Midnight Blues":
                    fileName = "MidnightBlues.xaml";
                    break;
                default:
                    fileName = "ElementIce.xaml";
                    break;
            }

            ResourceDictionary theme = new ResourceDictionary();
            theme.Source = new Uri(@"pack://application:,,,/BPMinus;component/Themes/" + fileName);

            // The theme is the only merged dictionary, so the old one is dropped entirely.
            Resources.MergedDictionaries.Clear();
            Resources.MergedDictionaries.Add(theme);
        }

        /// <summary>
        /// Logs an unhandled exception and sends it as an error report; the exception is left
        /// unhandled, so the program still ends.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Trace.TraceError(String.Format("Unhandled exception: {0}", e.Exception));

            if (!ErrorReporting.PostErrorData(e.Exception.ToString()))
            {
                Trace.TraceError("The error report could not be sent.");
            }

            // The log is written through a buffered listener that is never closed on a crash.
            Trace.Flush();
        }
    }
}
