/*
 * Checks a remote changelog for a newer release and downloads and launches its installer.
 * RunUpdateCheck starts a background worker that fetches the changelog once, validates it against
 * an embedded schema and parses it, handing the result to the UI dispatcher. The worker's
 * completion handler compares the stable or test version, chosen by
 * UserSettings.UpdateToTestVersions, with the executing assembly's version. It then raises
 * NewVersionFound, VerifiedIsCurrentVersion or UpdateCheckFailed. DownloadLatestVersion saves the
 * installer to a fixed temp file and reports progress through notifying properties, and Install
 * runs that file and shuts the application down, so the expected order is check, download,
 * install.
 */
namespace BPMinus
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Reflection;
    using System.Windows;
    using System.Xml;
    using System.Xml.Schema;
    /// <summary>
    /// Callbacks from BackgroundWorker and WebClient come through the context active when the work
    /// was started, so when the public methods are called from the UI thread every event and
    /// property notification here is raised on that thread.
    /// </summary>
    public class UpdateManager : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// The URL to the changelog file.
        /// </summary>
        private static readonly string changelogUrl = "https://updates.example/Changelog.xml";

        /// <summary>
        /// The URL to the self-extracting installer for the current version.
        /// </summary>
        private static readonly string currentVersionUrl = "https://updates.example/GetCurrentVersion.php";

        /// <summary>
        /// The URL  to the self-extracting installer for the current test version.
        /// </summary>
        private static readonly string currentTestVersionUrl = "https://updates.example/GetTestVersion.php";

        /// <summary>
        /// The local filename to which the update will be downloaded prior to being run.
        /// </summary>
        private static readonly string fileName = "BPMinusSetup.exe";

        /// <summary>
        /// Global flag to indicate if the changelog xml validation failed.
        /// </summary>
        private static bool validationFailed = false;

        /// <summary>
        /// Local store of user's application settings.
        /// </summary>
        private readonly UserSettings userSettings = ApplicationManager.PreferencesManager.UserSettings;

        /// <summary>
        /// Background worker for the update check process.
        /// </summary>
        private readonly BackgroundWorker updateCheckWorker = new BackgroundWorker();
        
        /// <summary>
        /// The changelog for the most recently checked-for version.
        /// </summary>
        private Changelog changelog;

        /// <summary>
        /// The current version of this application.
        /// </summary>
        private Version currentApplicationVersion;

        /// <summary>
        /// Determines if this instance has been disposed of.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// If we're currently downloading a new version.
        /// </summary>
        private bool isDownloading;

        /// <summary>
        /// Determines if a downloaded update is ready to install.
        /// </summary>
        private bool isReadyToInstall;

        /// <summary>
        /// Path to the temporarily downloaded updated installation file.
        /// </summary>
        private string tempPath;

        /// <summary>
        /// Web client for the update check process.
        /// </summary>
        private WebClient updateCheckWebclient = new WebClient();

        /// <summary>
        /// Web client for the update download process.
        /// </summary>
        private WebClient updateDownloadWebclient = new WebClient();

        /// <summary>
        /// A value indicating how close to completion the download is, represented as a percentage.
        /// </summary>
        private double downloadPercent;

        /// <summary>
        /// Fires when a PropertyChanged event fires on this class or one of its children.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Fires when a new verion of the application has been found via changelog check.
        /// </summary>
        public event EventHandler<NewVersionEventArgs> NewVersionFound;

        /// <summary>
        /// Fires when the changelog verified that we're at the latest version.
        /// </summary>
        public event EventHandler VerifiedIsCurrentVersion;

        /// <summary>
        /// Fires when the update check fails to find a valid version.
        /// </summary>
        public event EventHandler UpdateCheckFailed;

        /// <summary>
        /// Gets the current download precentage - between 0 (not yet started) and 100 (complete).
        /// </summary>
        public double DownloadPercent
        {
            get
            {
                return downloadPercent;
            }

            protected set
            {
                // The old value is kept so PropertyChanged fires only on a real change; a progress
                // callback that reports 42 twice in a row notifies once.
                double oldDownloadPercent = downloadPercent;
                downloadPercent = value;
                if (oldDownloadPercent != downloadPercent)
                {
                    NotifyPropertyChanged("DownloadPercent");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether currently downloading an application update.
        /// </summary>
        public bool IsDownloading
        {
            get
            {
                return isDownloading;
            }

            protected set
            {
                // Same change-only rule: DownloadLatestVersion sets this true and the completion
                // handler sets it false, each notifying once.
                bool oldIsDownloading = isDownloading;
                isDownloading = value;
                if (oldIsDownloading != isDownloading)
                {
                    NotifyPropertyChanged("IsDownloading");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the update is downloaded.
        /// </summary>
        public bool IsReadyToInstall
        {
            get
            {
                return isReadyToInstall;
            }

            protected set
            {
                bool oldIsReadyToInstall = isReadyToInstall;
                isReadyToInstall = value;
                // Install checks this flag, so it turns true only from the download completion
                // handler after a finished, uncancelled download without error.
                if (oldIsReadyToInstall != isReadyToInstall)
                {
                    NotifyPropertyChanged("IsReadyToInstall");
                }
            }
        }

        /// <summary>
        /// Gets the currently running version of the appliation.
        /// </summary>
        public Version CurrentApplicationVersion
        {
            get
            {
                return currentApplicationVersion;
            }

            protected set
            {
                Version oldCurrentVersion = currentApplicationVersion;
                currentApplicationVersion = value;
                // System.Version compares by value here, so assigning an equal version from a new
                // object raises no notification.
                if (oldCurrentVersion != currentApplicationVersion)
                {
                    NotifyPropertyChanged("CurrentApplicationVersion");
                }
            }
        }
        /// <summary>
        /// Constructor.
        /// </summary>
        public UpdateManager()
        {
            // clean up any old leftover installers from previous update runs.
            CleanupOldInstallers();

            // set proxy to app default (for those in corporate environments).
            IWebProxy proxy = WebRequest.GetSystemWebProxy();
            // Default credentials pass the current user's credentials to the system proxy.
            proxy.Credentials = CredentialCache.DefaultCredentials;
            // One proxy object is shared by the check and download clients, so both requests take
            // the same route.
            this.updateCheckWebclient.Proxy = proxy;
            this.updateDownloadWebclient.Proxy = proxy;

            // set up background load event handlers for the changelog retrieval/parsing.
            this.updateCheckWorker.DoWork += new DoWorkEventHandler(this.updateCheckWorker_DoWork);
            // RunWorkerCompleted is raised through the context captured by RunWorkerAsync, so a
            // check started on the UI thread can raise its events from the completion handler
            // without a dispatcher hop.
            this.updateCheckWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.updateCheckWorker_RunWorkerCompleted);

            // set web event handlers for the download process.
            this.updateDownloadWebclient.DownloadFileCompleted += new AsyncCompletedEventHandler(this.updateDownloadWebclient_DownloadFileCompleted);
            // These handlers set bound properties directly, relying on WebClient delivering
            // progress and completion through the context active when DownloadFileAsync was
            // called.
            this.updateDownloadWebclient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(this.updateDownloadWebclient_DownloadProgressChanged);

            // The executing assembly is the one containing this class, and its version is what the
            // changelog versions are compared against.
            Assembly assembly = Assembly.GetExecutingAssembly();
            this.CurrentApplicationVersion = assembly.GetName().Version;
        }

        /// <summary>
        /// Cleanup routine.
        /// </summary>
        public void Dispose()
        {
            // Dispose(true) releases both web clients; suppressing finalization is the usual
            // pairing in the disposable pattern.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// More cleanup code.
        /// </summary>
        /// <param name="disposing">if we're cleaning up explicitly (true) or being collected by the GC (false).</param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes second and later calls do nothing, so disposing twice never touches
            // the already nulled clients.
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Dispose managed resources.
                    if (this.updateCheckWebclient != null)
                    {
                        this.updateCheckWebclient.Dispose();
                    }

                    if (this.updateDownloadWebclient != null)
                    {
                        this.updateDownloadWebclient.Dispose();
                    }
                }

                // Call the appropriate methods to clean up unmanaged resources here.
                this.updateDownloadWebclient = null;
                // CancelDownload tests the download client for null, so after disposal a cancel
                // request does nothing instead of reaching a disposed client.
                this.updateCheckWebclient = null;
                this.disposed = true;
            }
        }

        /// <summary>
        /// Internal handler to allow us to notify on property change events.
        /// </summary>
        /// <param name="info">the property that changed.</param>
        private void NotifyPropertyChanged(String info)
        {
            // With no subscribers nothing is raised; this is how every property setter in the
            // class notifies.
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// We're running on background thread: get the changelog and see if the version is updated.
        /// </summary>
        /// <param name="sender">our update check worker.</param>
        /// <param name="e">no args.</param>
        private void updateCheckWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // A blocking download is used because this runs on the worker thread. The bytes
                // are kept so the document can be read twice, once to validate and once to parse,
                // without fetching it again.
                byte[] changelogData = this.updateCheckWebclient.DownloadData(changelogUrl);
                bool valid = false;
                using (MemoryStream ms = new MemoryStream(changelogData))
                using (XmlTextReader reader = new XmlTextReader(ms))
                {
                    // A null resolver stops the reader from fetching any external DTD or entity
                    // that the changelog refers to.
                    reader.XmlResolver = null;
                    // Validation reads the stream to its end, which is why a fresh stream over the
                    // same bytes is opened for parsing below.
                    valid = ValidateChangelog(reader);
                }

                if (!valid)
                {
                    // The failure is raised on the UI thread. Because changelog stays null, the
                    // completion handler that follows raises nothing more.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)this.RaiseUpdateCheckFailed);
                    return;
                }

                using (MemoryStream ms = new MemoryStream(changelogData))
                using (XmlTextReader reader = new XmlTextReader(ms))
                {
                    reader.XmlResolver = null;

                    // skip root element, jump to child element.
                    while (reader.ReadToFollowing("Changelog"))
                    {
                        // Each Changelog element found replaces the one before, so with several in
                        // the document the last one is compared; ReadSubtree confines
                        // Changelog.ReadXMLElement to the current element.
                        Changelog newChangelog = Changelog.ReadXMLElement(reader.ReadSubtree());
                        // Without a running WPF application there is no dispatcher, so the parsed
                        // changelog is dropped and the check ends with no event.
                        if (System.Windows.Application.Current != null)
                        {
                            System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                // The field is written on the UI thread, the same thread on which
                                // RunUpdateCheck resets it and the completion handler reads it.
                                this.changelog = newChangelog;
                            }));
                        }
                    }
                }
            }
            catch (WebException webEx)
            {
                // log to the output window, but otherwise quietly fail.
                Trace.TraceError(String.Format("WebException while checking for updates: {0}", webEx.Message));

                // we have to raise the event on the main thread.
                if (System.Windows.Application.Current != null)
                {
                    // The failure event is queued to the dispatcher because DoWork runs on a pool
                    // thread; without an application the failure goes unreported.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        this.RaiseUpdateCheckFailed();
                    }));
                }
            }
        }

        /// <summary>
        /// Background thread finished, check to see if there's a new app version.
        /// </summary>
        /// <param name="sender">our update check worker.</param>
        /// <param name="e">no args.</param>
        private void updateCheckWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Any other exception the worker threw, such as a changelog element it could not read,
            // also fails the check.
            if (e.Error != null)
            {
                this.RaiseUpdateCheckFailed();
            }
            else if (this.changelog != null)
            {
                Version stableVersion = Version.Parse(this.changelog.CurrentVersion);
                Version betaVersion = Version.Parse(this.changelog.CurrentTestVersion);
                Version versionToCheckFor = this.userSettings.UpdateToTestVersions ? betaVersion : stableVersion;

                // are we out of date?
                if (versionToCheckFor > this.CurrentApplicationVersion)
                {
                    // Handlers receive the changelog held in the field at this moment, the one the
                    // comparison was made against.
                    this.RaiseNewVersionFound();
                }
                else
                {
                    // A version equal to or older than the running one counts as current, so a
                    // running build newer than the changelog also reports
                    // VerifiedIsCurrentVersion.
                    this.RaiseVerifiedIsCurrentVersion();
                }
            }
        }

        /// <summary>
        /// Fires if we couldn't find an update.
        /// </summary>
        private void RaiseVerifiedIsCurrentVersion()
        {
            if (null != this.VerifiedIsCurrentVersion)
            {
                this.VerifiedIsCurrentVersion(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Fires when a new application is found.
        /// </summary>
        private void RaiseNewVersionFound()
        {
            if (null != this.NewVersionFound)
            {
                // The args hold the same changelog object the manager keeps; the constructor only
                // assigns it.
                this.NewVersionFound(this, new NewVersionEventArgs(this.changelog));
            }
        }

        /// <summary>
        /// Fires if the change log can't be parsed.
        /// </summary>
        private void RaiseUpdateCheckFailed()
        {
            if (null != this.UpdateCheckFailed)
            {
                this.UpdateCheckFailed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Checks to see if the given xml validates according to the schema in the embedded resource.
        /// </summary>
        /// <param name="changeLogXmlReader">Changelog xml document to validate.</param>
        /// <returns>True if the data validates, false otherwise.</returns>
        private static bool ValidateChangelog(XmlTextReader changeLogXmlReader)
        {
            // The flag is static and ValidationHandler only ever sets it to true, so it must be
            // cleared first. Otherwise a failure from an earlier check would fail every later one.
            validationFailed = false;
            XmlReaderSettings readerSettings = new XmlReaderSettings();

            // only have the one schema.
            readerSettings.Schemas.Add(Utilities.LoadSchemaFromResource("BPMinus.Updates.ChangelogSchema.xsd"));
            // Schema validation makes the reader below call ValidationHandler for each problem.
            // Warnings are reported too, so a warning fails the changelog just like an error.
            readerSettings.ValidationType = ValidationType.Schema;
            // A schema embedded inline in the changelog is processed in addition to the one loaded
            // from the resource.
            readerSettings.ValidationFlags |= XmlSchemaValidationFlags.ProcessInlineSchema;
            readerSettings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
            readerSettings.ValidationEventHandler += new ValidationEventHandler(ValidationHandler);

            // The validating reader wraps the caller's text reader, whose own using block closes
            // it after this returns.
            using (XmlReader reader = XmlReader.Create(changeLogXmlReader, readerSettings)) 
            {
                try
                {
                    // Reading every node drives validation. The flag is checked after each node,
                    // so reading stops at the first node after a reported problem.
                    while (reader.Read())
                    {
                        if (validationFailed)
                        {
                            return false;
                        }
                    }
                }
                catch (XmlException ex)
                {
                    // Malformed XML surfaces as XmlException rather than as a validation event and
                    // is reported as invalid as well.
                    Trace.TraceError(String.Format("XMLException reading changelog: {0}", ex.Message));
                    return false;
                }

                // Reached only when the whole document was read without any validation event.
                return true;
            }
        }

        /// <summary>
        /// Event handler for when xml can't be validated.
        /// </summary>
        /// <param name="sender">unused.</param>
        /// <param name="e">the error event args.</param>
        private static void ValidationHandler(object sender, ValidationEventArgs e)
        {
            // Any severity, error or warning, marks the document invalid.
            validationFailed = true;
        }

        /// <summary>
        /// Fetches the changelog and sees if it matches current
        /// version being run. If it doesn't, raises NewVersionFound.
        /// </summary>
        public void RunUpdateCheck()
        {
            // A call made while a check is running is ignored rather than queued; the running
            // check still raises its own event.
            if (!this.updateCheckWorker.IsBusy)
            {
                // Clearing the previous result means the completion handler raises nothing unless
                // this run parses a new changelog.
                this.changelog = null;
                this.updateCheckWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Downloads the latest version as determined by the UpdateToTestVersions user variable.
        /// </summary>
        public void DownloadLatestVersion()
        {
            // State is reset before the download starts, so bound UI shows 0 percent and no
            // install option until the new file has completed.
            this.DownloadPercent = 0;
            this.IsReadyToInstall = false;
            this.IsDownloading = true;

            // This is the same setting the check used, so the installer fetched matches the
            // version that was compared.
            string urlToUse = this.userSettings.UpdateToTestVersions ? currentTestVersionUrl : currentVersionUrl;

            // download to temp file.
            this.tempPath = Path.Combine(Path.GetTempPath(), fileName);
            // The file name in the temp folder is always the same, so an earlier download is
            // overwritten; the next UpdateManager constructed deletes it.
            this.updateDownloadWebclient.DownloadFileAsync(new Uri(urlToUse), this.tempPath);
        }

        /// <summary>
        /// Cancels the in progress download.
        /// </summary>
        public void CancelDownload()
        {
            if (null != this.updateDownloadWebclient)
            {
                // A cancelled download still ends in DownloadFileCompleted with Cancelled set,
                // which leaves IsReadyToInstall false.
                this.updateDownloadWebclient.CancelAsync();
            }
        }

        /// <summary>
        /// Update  file has been downloaded.
        /// </summary>
        /// <param name="sender">unused.</param>
        /// <param name="e">whether the download was cancelled or failed.</param>
        private void updateDownloadWebclient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Runs after success, failure and cancellation alike, so IsDownloading always returns
            // to false.
            this.IsDownloading = false;
            // A cancelled or failed download leaves a partial or missing installer, which is not run.
            this.IsReadyToInstall = !e.Cancelled && e.Error == null;
        }

        /// <summary>
        /// Fires on download progress.  Updates DownloadPercent.
        /// </summary>
        /// <param name="sender">unused.</param>
        /// <param name="e">Progress info.</param>
        private void updateDownloadWebclient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // ProgressPercentage is a whole number from 0 to 100, stored here as a double.
            this.DownloadPercent = e.ProgressPercentage;
        }

        /// <summary>
        /// Runs the downloaded installation file.
        /// WARNING: shuts down application.
        /// </summary>
        public void Install()
        {
            // Without a completed download this does nothing, so calling it early neither starts a
            // process nor shuts the application down.
            if (this.IsReadyToInstall)
            {
                // The installer starts as a separate process before the shutdown request, so it
                // keeps running after this application exits.
                Process.Start(this.tempPath);
                // The WPF application is shut down right after launching, which is why callers are
                // warned in the summary.
                System.Windows.Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Removes possible installer file.
        /// </summary>
        private static void CleanupOldInstallers()
        {
            // attempt to blindly delete the setup file, ignore any errors.
            string tempPath = Path.Combine(Path.GetTempPath(), fileName);

            // Only the two expected file errors are caught and traced, so a locked or protected
            // leftover file does not stop construction.
            try
            {
                if (File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                }
            }
            catch (IOException ioex)
            {
                Trace.TraceError(String.Format("IOException while attempting to delete old installer: {0}", ioex.Message));
            }
            catch (UnauthorizedAccessException uaex)
            {
                Trace.TraceError(String.Format("UnauthorizedAccessException while attempting to delete old installer: {0}", uaex.Message));
            }
        }
    }
}
