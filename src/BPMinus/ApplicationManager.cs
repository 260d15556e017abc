/*
 * Holds one lazily created instance that owns the application's managers, its data and executable
 * folders, and a trace log file. Initialize must run before the static accessors are read, because
 * they return the fields it fills and give null until then. Initialize creates the data folder,
 * opens the log in it and registers the log with Trace, then builds the managers in a set order.
 * Dispose releases the update manager and the trace listener once, and any later call does
 * nothing.
 */
using System;
using Un4seen.Bass;
using System.IO;
using Un4seen.Bass.AddOn.Enc;
using System.Diagnostics;

namespace BPMinus
{
    /// <summary>
    /// Singleton to handle externals managers and constants
    /// </summary>
    public class ApplicationManager : IDisposable
    {
        private PlaybackManager playbackManager;
        private PlaylistManager playlistManager;
        private UpdateManager updateManager;
        private KeyboardManager keyboardManager;
        private PreferenceManager preferencesManager;

        private FileStream traceFileStream;
        private TextWriterTraceListener traceListener;

        private bool disposed;

        private string appDataFolder;
        private string executingFolder;

        /// <summary>
        /// Private so that the only instance is the one Instance creates.
        /// </summary>
        private ApplicationManager() { }
        private static ApplicationManager instance;
        public static ApplicationManager Instance
        {
            get
            {
                // Created on first read; the constructor leaves every field unset until Initialize
                // runs.
                if (instance == null) instance = new ApplicationManager();
                return instance;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// disposing is true when called through Dispose; the disposed flag makes any repeated call
        /// return at once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed) return;

            if (disposing)
            {
                if (updateManager != null) updateManager.Dispose();
                if (traceListener != null) traceListener.Dispose();
            }

            traceListener = null;

            disposed = true;
        }

        public void Initialize()
        {
            // The per-user roaming application data folder plus a BPMinus subfolder, which also
            // receives the log file.
            appDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BPMinus");
            executingFolder = AppDomain.CurrentDomain.BaseDirectory;

            #region Log file initialization

            if (!Directory.Exists(appDataFolder))
            {
                // CreateDirectory also builds any missing parent folders.
                Directory.CreateDirectory(appDataFolder);
            }

            string logFilePath = Path.Combine(appDataFolder, "bpminus.log");
            try
            {
                // FileMode.Create truncates an earlier log, so each run starts a fresh file.
                traceFileStream = new FileStream(logFilePath, FileMode.Create);
                traceListener = new TextWriterTraceListener(traceFileStream);
                // Prefixes each traced entry with its date and time.
                traceListener.TraceOutputOptions = TraceOptions.DateTime;
                Trace.Listeners.Add(traceListener);
            }
            catch (IOException ex)
            {
                // If the file can't be opened, the error goes to any other Trace listeners, and
                // startup continues without the file listener.
                Trace.TraceError(string.Format("IOException writing log file: {0}", ex.Message));
            }
            #endregion

            playlistManager = new PlaylistManager();
            preferencesManager = new PreferenceManager();

            // Require playlistManager to be completely initialized before playbackManager
            playbackManager = new PlaybackManager();
            updateManager = new UpdateManager();
            keyboardManager = new KeyboardManager();
        }

        public static PlaybackManager PlaybackManager
        {
            // Each static shortcut reads through Instance, so it returns null until Initialize has
            // run.
            get { return Instance.playbackManager; }
        }

        public static PlaylistManager PlaylistManager
        {
            get { return Instance.playlistManager; }
        }

        public static UpdateManager UpdateManager
        {
            get { return Instance.updateManager; }
        }

        public static KeyboardManager KeyboardManager
        {
            get { return Instance.keyboardManager; }
        }
        
        public static PreferenceManager PreferencesManager
        {
            get { return Instance.preferencesManager; }
        }

        public static string AppDataFolder
        {
            get { return Instance.appDataFolder; }
        }

        public static string ExecutingFolder
        {
            get { return Instance.executingFolder; }
        }
    }
}
