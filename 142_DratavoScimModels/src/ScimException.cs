using System;
using System.Net;

namespace Dratavo.Scim.Models
{
    /// <summary>
    /// Scim Exception.
    /// </summary>
    public class ScimException : Exception
    {
        /// <summary>
        /// Constructor for SCIM exception.
        /// </summary>
        /// <param name="statusCode">HttpStatus code for the exception.</param>
        /// <param name="errorMsg">Error message.</param>
        public ScimException(HttpStatusCode statusCode, string errorMsg) : base(errorMsg)
        {
            // The status code is kept apart from the message so that callers can choose the HTTP
            // response status from it.
            StatusCode = statusCode;
            ErrorMsg = errorMsg;
        }

        /// <summary>
        /// Http Status Code.
        /// </summary>
        public HttpStatusCode StatusCode { get; }

        /// <summary>
        /// Error Message.
        /// </summary>
        public string ErrorMsg { get; }
    }
}
