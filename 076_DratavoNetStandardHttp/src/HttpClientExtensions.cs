using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using IdentityModel.Client;
using Newtonsoft.Json;

namespace Dratavo.NetStandard.Http
{
    /// <summary>
    /// Extensions on the HttpClient class.
    /// </summary>
    public static class HttpClientExtensions
    {
        /// <summary>
        /// Sends a message to an endpoint and retrieves a response.
        /// </summary>
        /// <typeparam name="TRequest">The type of request.</typeparam>
        /// <typeparam name="TResponse">The type of response.</typeparam>
        /// <param name="client">The base HTTP client.</param>
        /// <param name="method">The type of request.</param>
        /// <param name="endpoint">The endpoint to send the request.</param>
        /// <param name="token">The Bearer token for proof of identification.</param>
        /// <param name="request">The request to send.</param>
        public static async Task<TResponse> RequestResponse<TRequest, TResponse>(this HttpClient client, HttpMethod method, string endpoint, string token, TRequest request) =>
            JsonConvert.DeserializeObject<TResponse>(
                await (await client.SendRequest(method, endpoint, token, request))
                            .Content.ReadAsStringAsync().ConfigureAwait(false));
        /// <summary>
        /// Sends a GET request to the specified endpoint and retrieves the response.
        /// </summary>
        /// <typeparam name="TResponse">The resulting response.</typeparam>
        /// <param name="client">The base HTTP client.</param>
        /// <param name="endpoint">The base endpoint to send the request.</param>
        /// <param name="token">The Bearer token authentication.</param>
        /// <param name="identifier">The token for concatenation with the base endpoint.</param>
        /// <returns>The resulting response.</returns>
        /// <exception cref="ArgumentException">Missing value for endpoint, token, or identifier.</exception>
        public static async Task<TResponse> GetRequest<TResponse>(this HttpClient client, string endpoint, string token, string identifier)
        {
            if (String.IsNullOrWhiteSpace(endpoint)) {
                throw new ArgumentException(nameof(endpoint));
            }
            if (String.IsNullOrWhiteSpace(token)) {
                throw new ArgumentException(nameof(token));
            }
            if (String.IsNullOrWhiteSpace(identifier)) {
                throw new ArgumentException(nameof(identifier));
            }
            UriBuilder endpointForCode = new UriBuilder(endpoint);
            // Path.Combine uses the platform separator, so on Windows the identifier is joined
            // with a backslash. When the identifier starts with a separator, the base path is
            // dropped: "/api" and "/x" give "/x".
            endpointForCode.Path = Path.Combine(endpointForCode.Path, identifier);
            var requestMessage = new HttpRequestMessage()
            {
                Method = HttpMethod.Get,
                RequestUri = endpointForCode.Uri
            };
            // The Authorization header is set on this message rather than on the shared client's
            // default headers, so each call carries only its own token.
            requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            var resultMessage = await client.SendAsync(requestMessage);
            // An error status throws HttpRequestException here, before any body is read, so the
            // caller never sees the reply content.
            resultMessage.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<TResponse>(await resultMessage.Content.ReadAsStringAsync().ConfigureAwait(false));
        }
        /// <summary>
        /// Sends an HTTP request to the given endpoint.
        /// </summary>
        /// <typeparam name="T">The type of request.</typeparam>
        /// <param name="client">The base HTTP client.</param>
        /// <param name="method">The HTTP request method to use.</param>
        /// <param name="endpoint">The URI to send the request.</param>
        /// <param name="token">The authentication token (required).</param>
        /// <param name="request">The request to send.</param>
        /// <returns>A task of the response message.</returns>
        public static async Task<HttpResponseMessage> SendRequest<T>(this HttpClient client, HttpMethod method, string endpoint, string token, T request)
        {
            // GetRequest has no null check for the client, so a null client there fails with
            // NullReferenceException on the first use instead.
            if (client == null) {
                throw new ArgumentNullException(nameof(client));
            }
            if (String.IsNullOrWhiteSpace(endpoint)) {
                throw new ArgumentException(nameof(endpoint));
            }
            if (String.IsNullOrWhiteSpace(token)) {
                throw new ArgumentException(nameof(token));
            }
            // A null request is rejected, so a bodyless call cannot be sent through this method.
            // Every request carries a UTF-8 JSON body.
            if (request == null) {
                throw new ArgumentNullException(nameof(request));
            }
            var requestMessage = new HttpRequestMessage()
            {
                Method = method,
                RequestUri = new Uri(endpoint),
                Content = new StringContent(
                        content: JsonConvert.SerializeObject(request),
                        encoding: Encoding.UTF8,
                        mediaType: "application/json")
            };
            requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            var resultMessage = await client.SendAsync(requestMessage);
            resultMessage.EnsureSuccessStatusCode();
            return resultMessage;
        }
    }
}
