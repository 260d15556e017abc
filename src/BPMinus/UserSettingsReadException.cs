/*
 * Defines an exception type that adds no members to Exception; each constructor passes its
 * arguments straight to the base class.
 */
using System;
using System.Runtime.Serialization;

namespace BPMinus
{
    public class UserSettingsReadException : Exception
    {
        public UserSettingsReadException(string message)
            : base(message)
        {

        }

        public UserSettingsReadException(string message, Exception innerException)
            : base(message, innerException)
        {

        }

        public UserSettingsReadException()
            : base()
        {
            
        }

        /// <summary>
        /// Used when a serialized instance is rebuilt; being protected, only subclasses and
        /// serialization can call it.
        /// </summary>
        protected UserSettingsReadException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }
}
