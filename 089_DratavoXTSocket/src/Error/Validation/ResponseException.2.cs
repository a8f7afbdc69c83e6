using Dratavo.XTSocket.Error.@base;

namespace Dratavo.XTSocket.Error.validation {

    /// <summary>
    /// This exception is thrown when the response is not valid.
    /// </summary>
    public class ResponseException : ValidationException {

        /// <summary>
        /// The constructor of the <see cref="ResponseException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="status">The <see cref="XTSStatus"/> of the exception. Default value <see cref="XTSStatus.RESPONSE"/></param>
        public ResponseException(string message, XTSStatus status = XTSStatus.RESPONSE) : base(message, status) {
        }
    }
}
