/*
 * ConnectExceptionHandler maps this exception to 402 Payment Required. ScimExceptionFilter has no
 * case for it and answers 500.
 */
using System;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions
{
    /// <summary>
    /// The four overloads mirror BaseException's, so the parameter, message and inner exception
    /// pass through as given.
    /// </summary>
    public class InvalidLicenseException : BaseException
    {
        #region Constructors

        /// <inheritdoc />
        public InvalidLicenseException(ErrorCode errorCode) : base(errorCode) { }

        /// <inheritdoc />
        public InvalidLicenseException(ErrorCode errorCode, string parameter) : base(errorCode, parameter) { }

        /// <inheritdoc />
        public InvalidLicenseException(ErrorCode errorCode, string parameter, string message) : base(errorCode, parameter, message) { }
        
        /// <inheritdoc />
        public InvalidLicenseException(ErrorCode errorCode, string parameter, string message, Exception innerException) : base(errorCode, parameter, message, innerException) { }
        #endregion
    }
}
