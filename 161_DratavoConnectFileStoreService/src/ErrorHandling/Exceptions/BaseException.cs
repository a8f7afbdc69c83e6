namespace Dratavo.Connect.FileStoreService.ErrorHandling.Exceptions
{
    /// <summary>
    /// Represents a base class for exceptions in the FileStoreService.
    /// </summary>
    public class BaseException : Exception
    {
        /// <summary>
        /// Gets the error code associated with the exception.
        /// </summary>
        public ErrorCode ErrorCode { get; }

        /// <summary>
        /// Gets the parameter associated with the exception, if any.
        /// </summary>
        public string? Parameter { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseException"/> class.
        /// </summary>
        /// <param name="errorCode">The error code that describes the error.</param>
        public BaseException(ErrorCode errorCode)
        {
            // No message is passed to Exception here, so Message holds the framework's default
            // text and Parameter stays null.
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseException"/> class.
        /// </summary>
        /// <param name="errorCode">The error code that describes the error.</param>
        /// <param name="parameter">The parameter associated with the error, if any.</param>
        public BaseException(ErrorCode errorCode, string? parameter)
        {
            // Parameter may be null; derived types pass null when they have no entity ID or
            // argument name to report.
            ErrorCode = errorCode;
            Parameter = parameter;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseException"/> class with a specified error message and error code.
        /// </summary>
        /// <param name="errorCode">The error code that describes the error.</param>
        /// <param name="parameter">The parameter associated with the error, if any.</param>
        /// <param name="message">The message that describes the error.</param>
        public BaseException(ErrorCode errorCode, string? parameter, string message) : base(message)
        {
            // The message goes only to Exception.Message; ErrorCode and Parameter are stored
            // separately so they can be copied into an ErrorView.
            ErrorCode = errorCode;
            Parameter = parameter;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseException"/> class with a specified error message, error code, and inner exception.
        /// </summary>
        /// <param name="errorCode">The error code that describes the error.</param>
        /// <param name="parameter">The parameter associated with the error, if any.</param>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public BaseException(ErrorCode errorCode, string? parameter, string message, Exception innerException) : base(message, innerException)
        {
            // The inner exception is kept through the Exception base, so the cause stays reachable
            // via InnerException while ErrorCode and Parameter carry the client-facing details.
            ErrorCode = errorCode;
            Parameter = parameter;
        }
    }
}
