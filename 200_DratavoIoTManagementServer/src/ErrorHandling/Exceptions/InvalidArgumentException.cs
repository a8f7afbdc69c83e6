/*
 * Invalid-argument error that always names the offending argument: every constructor requires
 * argName and passes it as the base parameter, optionally with a message and an inner exception.
 */
using System;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.ErrorHandling.Exceptions
{
    public class InvalidArgumentException : BaseException
    {
        public InvalidArgumentException(ErrorCode errorCode, string argName)
            : base(errorCode, argName)
        {
        }

        public InvalidArgumentException(ErrorCode errorCode, string argName, string message)
            : base(errorCode, argName, message)
        {
        }

        public InvalidArgumentException(ErrorCode errorCode, string argName, string message, Exception innerException)
            : base(errorCode, argName, message, innerException)
        {
        }
    }
}
