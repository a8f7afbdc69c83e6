// Ignore Spelling: XTS

using Dratavo.XTSocket.Error.@base;

namespace Dratavo.XTSocket.Error.validation {
    /// <summary>
    /// This exception is thrown when the request is not valid.
    /// </summary>
    public class RequestException : ValidationException {

        /// <summary>
        /// The constructor of the <see cref="RequestException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="status">The <see cref="XTSStatus"/> of the exception. Default value <see cref="XTSStatus.REQUEST"/></param>
        public RequestException(string message, XTSStatus status = XTSStatus.REQUEST) : base(message, status) {
        }
    }
}
