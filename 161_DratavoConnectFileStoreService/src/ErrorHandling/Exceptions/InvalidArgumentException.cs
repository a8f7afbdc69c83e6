namespace Dratavo.Connect.FileStoreService.ErrorHandling.Exceptions
{
    /// <summary>
    /// Represents an exception that is thrown when an invalid argument is encountered.
    /// </summary>
    public class InvalidArgumentException : BaseException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidArgumentException"/> class.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <param name="argName">The name of the invalid argument.</param>
        public InvalidArgumentException(ErrorCode errorCode, string argName) : base(errorCode, argName)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidArgumentException"/> class.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <param name="argName">The name of the invalid argument.</param>
        /// <param name="message">The error message.</param>
        public InvalidArgumentException(ErrorCode errorCode, string argName, string message) : base(errorCode, argName, message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidArgumentException"/> class.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <param name="argName">The name of the invalid argument.</param>
        /// <param name="message">The error message.</param>
        /// <param name="innerException">The inner exception.</param>
        public InvalidArgumentException(ErrorCode errorCode, string argName, string message, Exception innerException) : base(errorCode, argName, message, innerException)
        {
        }
    }
}
