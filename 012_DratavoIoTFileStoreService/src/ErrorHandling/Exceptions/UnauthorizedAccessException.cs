/*
 * Exception carrying an ErrorCode for denied access; each constructor hands its arguments to
 * BaseException.
 */
namespace Dratavo.IoT.FileStoreService.ErrorHandling.Exceptions
{
    public class UnauthorizedAccessException : BaseException
    {
        public UnauthorizedAccessException(ErrorCode errorCode) : base(errorCode)
        {
        }

        /// <summary>
        /// Passes null as the base's second argument, so this exception never carries a parameter
        /// alongside its code.
        /// </summary>
        public UnauthorizedAccessException(ErrorCode errorCode, string message) : base(errorCode, null, message)
        {
        }

        public UnauthorizedAccessException(ErrorCode errorCode, string message, Exception innerException) : base(errorCode, null, message, innerException)
        {
        }
    }
}
