/*
 * ConnectExceptionHandler answers this exception with 503 Service Unavailable. ScimExceptionFilter
 * has no case for it and answers 500.
 */
using System;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions
{
    /// <summary>
    /// The message overloads pass a null parameter, and one of them also keeps the inner exception
    /// for the log.
    /// </summary>
    public class UnavailableServiceException : BaseException
    {
        #region Constructors

        /// <inheritdoc />
        public UnavailableServiceException(ErrorCode errorCode) : base(errorCode) { }

        /// <inheritdoc />
        public UnavailableServiceException(ErrorCode errorCode, string message) : base(errorCode, null, message) { }

        /// <inheritdoc />
        public UnavailableServiceException(ErrorCode errorCode, string message, Exception innerException) : base(errorCode, null, message, innerException) { }

        #endregion
    }
}
