namespace Dratavo.Connect.FileStoreService.ErrorHandling.Exceptions
{
    /// <summary>
    /// Represents an exception that is thrown when an operation fails.
    /// </summary>
    public class FailedOperationException : BaseException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FailedOperationException"/> class.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        public FailedOperationException(ErrorCode errorCode) : base(errorCode)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FailedOperationException"/> class.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <param name="message">The error message.</param>
        public FailedOperationException(ErrorCode errorCode, string message) : base(errorCode, null, message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FailedOperationException"/> class.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <param name="message">The error message.</param>
        /// <param name="innerException">The inner exception.</param>
        public FailedOperationException(ErrorCode errorCode, string message, Exception innerException) : base(errorCode, null, message, innerException)
        {
        }
    }
}
