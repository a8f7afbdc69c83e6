/*
 * Fixes the shared generic exception base to the WebEntities ErrorCode type, so the server's
 * exceptions derive from one non-generic class. Each of its four constructors passes its arguments
 * to the generic base unchanged and in the same order.
 */
using System;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.ErrorHandling.Exceptions
{
    public class BaseException : Common.Exceptions.BaseException<ErrorCode>
    {
        public BaseException(ErrorCode errorCode)
            : base(errorCode)
        {
        }

        public BaseException(ErrorCode errorCode, string parameter)
            : base(errorCode, parameter)
        {
        }

        public BaseException(ErrorCode errorCode, string parameter, string message)
            : base(errorCode, parameter, message)
        {
        }

        public BaseException(ErrorCode errorCode, string parameter, string message, Exception innerException)
            : base(errorCode, parameter, message, innerException)
        {
        }
    }
}
