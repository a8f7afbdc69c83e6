/*
 * Error for a failed service call, forwarded to the local BaseException with a null parameter
 * unless an argument name is given.
 */
using System;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.ErrorHandling.Exceptions
{
    public class FailedServiceCallException : BaseException
    {
        public FailedServiceCallException(ErrorCode errorCode) : base(errorCode) { }
        /// <summary>
        /// With two strings the first is the message, but with three the first is the argument name
        /// and the second the message.
        /// </summary>
        public FailedServiceCallException(ErrorCode errorCode, string message) : base(errorCode, null, message) { }
        public FailedServiceCallException(ErrorCode errorCode, string argName, string message) : base(errorCode, argName, message) { }
        public FailedServiceCallException(ErrorCode errorCode, string message, Exception innerException) : base(errorCode, null, message, innerException) { }
    }
}
