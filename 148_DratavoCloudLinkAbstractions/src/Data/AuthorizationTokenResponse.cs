using System.Net;

namespace Dratavo.CloudLink.Abstractions.Data
{
    /// <summary>
    /// Represents the OAuth token response.
    /// </summary>
    public sealed class AuthorizationTokenResponse
    {
        /// <summary>
        /// Access Token.
        /// </summary>
        public string AccessToken { get; set; }

        /// <summary>
        /// Http Status Code.
        /// </summary>
        public HttpStatusCode StatusCode { get; set; }
    }
}
