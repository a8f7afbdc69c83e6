using System;

namespace Dratavo.Cryptography.Est.Exceptions
{
    /// <summary>
    /// Exception that is thrown when a connection to an EST server fails.
    /// </summary>
    public class EstServerConnectionFailedException : Exception
    {
        /// <summary>
        /// Constructs a new EST server connection failed exception.
        /// </summary>
        /// <param name="message">
        /// The error message.
        /// </param>
        /// <param name="inner">
        /// The original exception.
        /// </param>
        public EstServerConnectionFailedException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
