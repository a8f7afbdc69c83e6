using System;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.CloudLink.Abstractions.Exceptions
{
    /// <summary>
    /// Exception that is thrown whenever the user requests non-existent configuration data
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class MissingConfigurationException : Exception
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MissingConfigurationException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="errorCodes">(<see cref="string"/> keyname, <see cref="ExceptionCodes" /> errorValue) Dictionary of error codes</param>
        public MissingConfigurationException(string message, params (string keyName, ExceptionCodes errorValue)[] errorCodes) : base(message)
        {
            // The base constructor has already received the message. Null is rejected here with an
            // ArgumentException naming "message".
            ErrorMessage = message ?? throw new ArgumentException($"{nameof(message)}");
            // Each tuple becomes an entry in Exception.Data. An empty array adds nothing, and a
            // repeated keyName makes Data.Add throw an ArgumentException.
            foreach (var errorCode in errorCodes)
            {
                Data.Add(errorCode.keyName, errorCode.errorValue);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a human-readable description of the error.
        /// </summary>
        public string ErrorMessage { get; }

        #endregion
    }
}
