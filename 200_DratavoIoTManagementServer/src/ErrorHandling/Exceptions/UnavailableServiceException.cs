/*
 * Service-unavailable error that never sets the base parameter: each constructor passes null for
 * it, plus an optional message and inner exception.
 */
using System;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.ErrorHandling.Exceptions
{
    public class UnavailableServiceException : BaseException
    {
        public UnavailableServiceException(ErrorCode errorCode) : base(errorCode) { }

        public UnavailableServiceException(ErrorCode errorCode, string message) : base(errorCode, null, message) { }

        public UnavailableServiceException(ErrorCode errorCode, string message, Exception innerException) : base(errorCode, null, message, innerException) { }
    }
}
