/*
 * Access-denied error that passes a null parameter, with an optional message and inner exception,
 * to the local BaseException. Inside this namespace the name resolves to this class, not to the
 * System type of the same name.
 */
using System;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.ErrorHandling.Exceptions
{
    public class UnauthorizedAccessException : BaseException
    {
        public UnauthorizedAccessException(ErrorCode errorCode) : base(errorCode)
        {
        }

        public UnauthorizedAccessException(ErrorCode errorCode, string message) : base(errorCode, null, message)
        {
        }

        public UnauthorizedAccessException(ErrorCode errorCode, string message, Exception innerException) : base(errorCode, null, message, innerException)
        {
        }
    }
}
