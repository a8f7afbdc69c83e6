/*
 * Project-wide exception base that fixes the error-code type to ErrorCode; each constructor passes
 * its arguments unchanged to the generic base. ConnectExceptionHandler copies its ErrorCode and
 * Parameter into the ErrorView response body.
 */
using System;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions
{
    public class BaseException : Common.Exceptions.BaseException<ErrorCode>
    {
        public BaseException(ErrorCode errorCode) : base(errorCode) { }

        public BaseException(ErrorCode errorCode, string parameter) : base(errorCode, parameter) { }

        public BaseException(ErrorCode errorCode, string parameter, string message) : base(errorCode, parameter, message) { }
        
        public BaseException(ErrorCode errorCode, string parameter, string message, Exception innerException) : base(errorCode, parameter, message, innerException) { }
    }
}
