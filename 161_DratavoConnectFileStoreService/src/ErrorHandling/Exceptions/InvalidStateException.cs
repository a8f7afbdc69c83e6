namespace Dratavo.Connect.FileStoreService.ErrorHandling.Exceptions
{
    /// <summary>
    /// Represents an exception that is thrown when an operation is performed in an invalid state.
    /// </summary>
    public class InvalidStateException : BaseException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidStateException"/> class.
        /// </summary>
        /// <param name="errorCode">The error code associated with the exception.</param>
        public InvalidStateException(ErrorCode errorCode) : base(errorCode)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidStateException"/> class.
        /// </summary>
        /// <param name="errorCode">The error code associated with the exception.</param>
        /// <param name="message">The message that describes the exception.</param>
        public InvalidStateException(ErrorCode errorCode, string message) : base(errorCode, null, message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidStateException"/> class.
        /// </summary>
        /// <param name="errorCode">The error code associated with the exception.</param>
        /// <param name="message">The message that describes the exception.</param>
        /// <param name="innerException">The exception that caused the current exception.</param>
        public InvalidStateException(ErrorCode errorCode, string message, Exception innerException) : base(errorCode, null, message, innerException)
        {
        }
    }
}
