namespace Dratavo.IoT.FileStoreService.ErrorHandling.Exceptions
{
    /// <summary>
    /// Represents an exception that is thrown when a service call fails.
    /// </summary>
    public class FailedServiceCallException : BaseException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FailedServiceCallException"/> class.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        public FailedServiceCallException(ErrorCode errorCode) : base(errorCode)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FailedServiceCallException"/> class.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <param name="message">The error message.</param>
        public FailedServiceCallException(ErrorCode errorCode, string message) : base(errorCode, null, message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FailedServiceCallException"/> class.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <param name="message">The error message.</param>
        /// <param name="innerException">The inner exception.</param>
        public FailedServiceCallException(ErrorCode errorCode, string message, Exception innerException) : base(errorCode, null, message, innerException)
        {
        }
    }
}
