namespace Dratavo.IoT.FileStoreService.ErrorHandling.Exceptions
{
    /// <summary>
    /// Represents an exception that is thrown when a service is unavailable.
    /// </summary>
    public class UnavailableServiceException : BaseException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnavailableServiceException"/> class.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        public UnavailableServiceException(ErrorCode errorCode) : base(errorCode)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnavailableServiceException"/> class.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <param name="message">The error message.</param>
        public UnavailableServiceException(ErrorCode errorCode, string message) : base(errorCode, null, message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnavailableServiceException"/> class.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <param name="message">The error message.</param>
        /// <param name="innerException">The inner exception.</param>
        public UnavailableServiceException(ErrorCode errorCode, string message, Exception innerException) : base(errorCode, null, message, innerException)
        {
        }
    }
}
