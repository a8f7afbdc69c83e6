/*
 * Authentication-failure error with the same three constructor shapes as InvalidStateException:
 * error code alone, with a message, or with a message and an inner exception. In each case the
 * base parameter is null.
 */
using System;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.ErrorHandling.Exceptions
{
    public class UserAuthenticationException : BaseException
    {
        public UserAuthenticationException(ErrorCode errorCode) : base(errorCode)
        {
        }

        public UserAuthenticationException(ErrorCode errorCode, string message) : base(errorCode, null, message)
        {
        }

        public UserAuthenticationException(ErrorCode errorCode, string message, Exception innerException) : base(errorCode, null, message, innerException)
        {
        }
    }
}
