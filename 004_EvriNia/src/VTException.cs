using System;

namespace EvriNia
{
    /// <summary>
    /// An error whose message is meant for the user.
    /// </summary>
    public class VTException : Exception
    {
        public VTException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the underlying cause for logging, while the message stays user-facing.
        /// </summary>
        public VTException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
