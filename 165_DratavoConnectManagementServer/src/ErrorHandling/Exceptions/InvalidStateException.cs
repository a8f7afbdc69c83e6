/*
 * ConnectExceptionHandler answers this exception with 400, while ScimExceptionFilter answers it
 * with 500.
 */
using System;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions
{
    /// <summary>
    /// No overload accepts a parameter value; the message overloads pass null for it.
    /// </summary>
    public class InvalidStateException : BaseException
    {
        #region Constructors

        /// <inheritdoc />
        public InvalidStateException(ErrorCode errorCode) : base(errorCode) { }

        /// <inheritdoc />
        public InvalidStateException(ErrorCode errorCode, string message) : base(errorCode, null, message) { }

        /// <inheritdoc />
        public InvalidStateException(ErrorCode errorCode, string message, Exception innerException) : base(errorCode, null, message, innerException) { }

        #endregion
    }
}
