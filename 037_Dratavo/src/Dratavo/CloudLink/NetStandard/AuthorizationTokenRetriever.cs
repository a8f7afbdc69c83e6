using System;
using System.Net.Http;
using System.Threading.Tasks;
using Dratavo.CloudLink.Abstractions.Data;

namespace Dratavo.CloudLink.NetStandard
{
    /// <summary>
    /// Wrapper class for the delegate function to retrieve OAuth2 authorization tokens.
    /// </summary>
    public sealed class AuthorizationTokenRetriever
    {
        /// <summary>
        /// The delegate and the client are fixed for the lifetime of the retriever. Every token
        /// request goes through this pair.
        /// </summary>
        private readonly RetrieveAuthorizationToken _retrieveToken;
        private readonly HttpClient _httpClient;

        /// <summary>
        /// Creates a new instance of the retriever which holds a provided access token retriever delegate.
        /// </summary>
        /// <param name="retrieveToken">
        /// The delegate which is capable of retrieving an OAuth2 access token on invocation.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// If either of the supplied arguments are null or empty.
        /// </exception>
        public AuthorizationTokenRetriever(HttpClient httpClient, RetrieveAuthorizationToken retrieveToken)
        {
            // retrieveToken is checked first, so when both arguments are null the exception names
            // retrieveToken.
            _retrieveToken = retrieveToken ?? throw new ArgumentNullException(nameof(retrieveToken));
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        }

        /// <summary>
        /// Retrieves access token using the available token retrieval delegate.
        /// </summary>
        /// <param name="request">
        /// Token request body.
        /// </param>
        /// <returns>
        /// The Authorization Token.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// If the request argument is null.
        /// </exception>
        public Task<AuthorizationTokenResponse> RetrieveToken(AuthorizationTokenRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // The same HttpClient is handed to every invocation. This class never disposes it, so
            // the caller keeps ownership.
            return _retrieveToken.Invoke(_httpClient, request);
        }
    }
}
