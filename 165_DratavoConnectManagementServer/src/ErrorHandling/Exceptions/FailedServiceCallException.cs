/*
 * ConnectExceptionHandler answers this exception with 400 and not with a 5xx status.
 */
using System;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions
{
    /// <summary>
    /// A call with one string binds to the message overload and leaves the parameter null. With two
    /// strings, the first becomes the parameter and the second the message.
    /// </summary>
    public class FailedServiceCallException : BaseException
    {
        #region Constructors

        /// <inheritdoc />
        public FailedServiceCallException(ErrorCode errorCode) : base(errorCode) { }

        /// <inheritdoc />
        public FailedServiceCallException(ErrorCode errorCode, string message) : base(errorCode, null, message) { }

        /// <inheritdoc />
        public FailedServiceCallException(ErrorCode errorCode, string argName, string message) : base(errorCode, argName, message) { }

        /// <inheritdoc />
        public FailedServiceCallException(ErrorCode errorCode, string message, Exception innerException) : base(errorCode, null, message, innerException) { }

        #endregion
    }
}
