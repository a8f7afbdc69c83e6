/*
 * Invalid-state error with no parameter slot: each constructor passes null as the base parameter,
 * followed by an optional message and inner exception.
 */
using System;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.ErrorHandling.Exceptions
{
    public class InvalidStateException : BaseException
    {
        public InvalidStateException(ErrorCode errorCode) : base(errorCode) { }

        public InvalidStateException(ErrorCode errorCode, string message) : base(errorCode, null, message) { }

        public InvalidStateException(ErrorCode errorCode, string message, Exception innerException) : base(errorCode, null, message, innerException) 
        { 
        }
    }
}
