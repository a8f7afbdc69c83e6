using System;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions
{
    /// <summary>
    /// Mapped to 400 by both handlers. Every constructor requires the argument name, which ends up
    /// in the reply's Parameter.
    /// </summary>
    public class InvalidArgumentException : BaseException
    {
        #region Constructors

        /// <inheritdoc />
        public InvalidArgumentException(ErrorCode errorCode, string argName) : base(errorCode, argName) { }

        /// <inheritdoc />
        public InvalidArgumentException(ErrorCode errorCode, string argName, string message) : base(errorCode, argName, message) { }

        /// <inheritdoc />
        public InvalidArgumentException(ErrorCode errorCode, string argName, string message, Exception innerException) : base(errorCode, argName, message, innerException) { }

        #endregion
    }
}
