/*
 * ConnectExceptionHandler answers this exception with 400 Bad Request, not 401.
 * ScimExceptionFilter falls back to 500 for it.
 */
using System;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions
{
    /// <summary>
    /// No overload accepts a parameter value; the message overloads pass null for it.
    /// </summary>
    public class UserAuthenticationException : BaseException
    {
        #region Constructors

        /// <inheritdoc />
        public UserAuthenticationException(ErrorCode errorCode) : base(errorCode) { }

        /// <inheritdoc />
        public UserAuthenticationException(ErrorCode errorCode, string message) : base(errorCode, null, message) { }

        /// <inheritdoc />
        public UserAuthenticationException(ErrorCode errorCode, string message, Exception innerException) : base(errorCode, null, message, innerException) { }

        #endregion
    }
}
