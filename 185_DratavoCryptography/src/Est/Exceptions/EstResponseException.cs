using System;

namespace Dratavo.Cryptography.Est.Exceptions
{
    /// <summary>
    /// Exception that is thrown when an EST server responded with error.
    /// </summary>
    public class EstResponseException : Exception
    {
        #region Constructors

        /// <summary>
        /// Constructs a new EST response exception.
        /// </summary>
        /// <param name="message">
        /// The error message.
        /// </param>
        public EstResponseException(string message) : base(message)
        {
        }

        #endregion
    }
}
