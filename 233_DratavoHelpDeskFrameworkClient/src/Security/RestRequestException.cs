namespace Dratavo.HelpDesk.Framework.Security
{
    using System;
    using System.Net;

    /// <summary>
    /// A REST request that another service answered with a failure status.
    /// </summary>
    [Serializable]
    public class RestRequestException : Exception
    {
        public RestRequestException(string message, HttpStatusCode statusCode)
            : this(message, statusCode, null)
        {
        }

        public RestRequestException(string message, HttpStatusCode statusCode, string responseContent)
            : base(message)
        {
            StatusCode = statusCode;
            ResponseContent = responseContent;
        }

        public HttpStatusCode StatusCode { get; private set; }

        /// <summary>
        /// The body of the failed response, if any.
        /// </summary>
        public string ResponseContent { get; private set; }
    }
}
