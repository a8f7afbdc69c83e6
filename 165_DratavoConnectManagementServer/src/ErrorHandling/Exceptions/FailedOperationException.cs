/*
 * ConnectExceptionHandler answers this exception with 500 and its own ErrorCode.
 */
using System;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions
{
    /// <summary>
    /// The (errorCode, message, paramater) overload takes the message before the parameter and
    /// hands the two to the base in swapped order. Its argument order therefore differs from the
    /// base constructor's.
    /// </summary>
    public class FailedOperationException : BaseException
    {
        #region Constructors

        /// <inheritdoc />
        public FailedOperationException(ErrorCode errorCode) : base(errorCode) { }

        /// <inheritdoc />
        public FailedOperationException(ErrorCode errorCode, string message) : base(errorCode, null, message) { }

        /// <inheritdoc />
        public FailedOperationException(ErrorCode errorCode, string message, string paramater) : base(errorCode, paramater, message) { }

        /// <inheritdoc />
        public FailedOperationException(ErrorCode errorCode, string message, Exception innerException) : base(errorCode, null, message, innerException) { }

        #endregion
    }
}
