using Dratavo.XTSocket.Error.@base;

namespace Dratavo.XTSocket.Error.validation.response {

    /// <summary>
    /// Exception thrown when the response is null.
    /// </summary>
    public class NullResponseException : ResponseException {

        /// <summary>
        /// The constructor of the Null Response Exception class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="status">The <see cref="XTSStatus"/> of the exception. Default value <see cref="XTSStatus.NULL_RESPONSE"/></param>
        public NullResponseException(string message, XTSStatus status = XTSStatus.NULL_RESPONSE) : base(message, status) { }
    }
}
