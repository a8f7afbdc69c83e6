/*
 * The project's own access-denied exception, distinct from System.UnauthorizedAccessException.
 * Both error handlers map it to 403 Forbidden.
 */
using System;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions
{
    /// <summary>
    /// The message overloads pass null as the parameter, so no param is reported.
    /// </summary>
    public class UnauthorizedAccessException : BaseException
    {
        #region Constructors

        /// <inheritdoc />
        public UnauthorizedAccessException(ErrorCode errorCode) : base(errorCode) { }

        /// <inheritdoc />
        public UnauthorizedAccessException(ErrorCode errorCode, string message) : base(errorCode, null, message) { }

        /// <inheritdoc />
        public UnauthorizedAccessException(ErrorCode errorCode, string message, Exception innerException) : base(errorCode, null, message, innerException) { }

        #endregion
    }
}
