/*
 * License error that mirrors the local BaseException's four constructors one for one. It passes
 * the code, parameter, message and inner exception through in the same order and adds nothing.
 */
using System;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.ErrorHandling.Exceptions
{
    public class InvalidLicenseException : BaseException
    {
        public InvalidLicenseException(ErrorCode errorCode) : base(errorCode)
        {
        }

        public InvalidLicenseException(ErrorCode errorCode, string parameter) : base(errorCode, parameter)
        {
        }

        public InvalidLicenseException(ErrorCode errorCode, string parameter, string message) : base(errorCode, parameter, message)
        {
        }

        public InvalidLicenseException(ErrorCode errorCode, string parameter, string message, Exception innerException) : base(errorCode, parameter, message, innerException)
        {
        }
    }
}
