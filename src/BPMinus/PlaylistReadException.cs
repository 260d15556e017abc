using System;

namespace BPMinus {
    public class PlaylistReadException : Exception {
        /// <summary>
        /// Standard exceptions that should be called to do something useful
        /// with other exceptions, there isn't much reason to use them
        /// </summary>
        public PlaylistReadException(string message)
            : base(message) {
        }

        /// <summary>
        /// Keeps the underlying failure, with its type and stack trace, available through
        /// InnerException.
        /// </summary>
        public PlaylistReadException(string message, Exception innerException)
            : base(message, innerException) {
        }

        public PlaylistReadException() : base() { }
        /// <summary>
        /// Deserialization constructor; protected, so only the runtime or subclasses call it.
        /// </summary>
        protected PlaylistReadException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }

    }
}
