/*
 * Carries the Changelog of a newer release to NewVersionFound handlers. UpdateManager builds one
 * from its last parsed changelog when the version it checks for is newer than the running one.
 */
namespace BPMinus
{
    /// <summary>
    /// Version of EventArgs that contains newer version of changelog.
    /// </summary>
    public class NewVersionEventArgs : System.EventArgs
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="changelog">the changelog corresponding to the newer version found.</param>
        public NewVersionEventArgs(Changelog changelog)
        {
            this.Changelog = changelog;
        }

        /// <summary>
        /// Gets the version of the changelog corresponding to the newer version found.
        /// </summary>
        public Changelog Changelog { get; set; }
    }
}
