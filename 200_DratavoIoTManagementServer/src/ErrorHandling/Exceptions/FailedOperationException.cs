/*
 * Failed-operation error whose constructors forward a message, plus an optional parameter or inner
 * exception, to the local BaseException.
 */
using System;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.ErrorHandling.Exceptions
{
    public class FailedOperationException : BaseException
    {
        public FailedOperationException(ErrorCode errorCode) : base(errorCode) { }

        public FailedOperationException(ErrorCode errorCode, string message) : base(errorCode, null, message) { }

        /// <summary>
        /// The message comes before the parameter here, the reverse of the base order, so the two
        /// are swapped when forwarded.
        /// </summary>
        public FailedOperationException(ErrorCode errorCode, string message, string paramater) : base(errorCode, paramater, message) { }

        public FailedOperationException(ErrorCode errorCode, string message, Exception innerException) : base(errorCode, null, message, innerException) { }
    }
}
