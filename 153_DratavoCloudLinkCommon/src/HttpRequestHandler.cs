using System;
using System.Net;
using System.Text;
using System.Net.Http;
using System.Threading.Tasks;
using System.Threading;
using Newtonsoft.Json;

namespace Dratavo.CloudLink.Common
{
    /// <summary>
    /// HTTP request handling class
    /// </summary>
    public class HttpRequestHandler : IHttpRequestHandler
    {
        /// <summary>
        /// One client per handler; default headers such as Authorization apply to every request it
        /// sends.
        /// </summary>
        private readonly HttpClient httpClient;

        #region Constructor

        /// <summary>
        /// Parameterized constructor for initializing dependency
        /// </summary>
        /// <param name="httpClientFactory">The http client factory</param>
        public HttpRequestHandler(IHttpClientFactory httpClientFactory)
        {
            // The client comes from the factory, so its lifetime and handler pooling are managed
            // there, not here.
            this.httpClient = httpClientFactory.CreateClient();
        }
        #endregion

        #region Get

        /// <summary>
        /// Method to perform GET operation on given url
        /// </summary>
        /// <param name="resourceUrl">The resource URL</param>
        /// <param name="cancellationToken"> The cancellation token</param>
        /// <returns>Get the asynchronous response</returns>
        public async Task<HttpResponseMessage> GetAsync(string resourceUrl, CancellationToken cancellationToken = default(CancellationToken))
        {
            // ConfigureAwait(false) avoids resuming on a captured context, which matters because
            // callers block on Result elsewhere.
            return await this.httpClient.GetAsync(resourceUrl, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }
        #endregion

        #region Post

        /// <summary>
        /// Method to perform POST operation on given url
        /// </summary>
        /// <typeparam name="T">Type of the model being passed</typeparam>
        /// <param name="resourceUrl">The resource URL</param>
        /// <param name="model">The model being passed to send</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>Get the asynchronous response</returns>
        public async Task<HttpResponseMessage> PostAsync<T>(string resourceUrl, T model, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Newtonsoft serializes with its defaults, so property names and null handling follow
            // the model as written.
            StringContent content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
            return await this.httpClient.PostAsync(resourceUrl, content, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }
        #endregion

        #region Put

        /// <summary>
        /// Method to perform PUT operation on given url
        /// </summary>
        /// <typeparam name="T">Type of the model being passed</typeparam>
        /// <param name="resourceUrl">The resource URL</param>
        /// <param name="model">The model being passed to send</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>Get the asynchronous response</returns>
        public async Task<HttpResponseMessage> PutAsync<T>(string resourceUrl, T model, CancellationToken cancellationToken = default(CancellationToken))
        {
            StringContent content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
            return await this.httpClient.PutAsync(resourceUrl, content, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }
        #endregion

        #region Patch

        /// <summary>
        /// Method to perform PATCH operation on given url
        /// </summary>
        /// <typeparam name="T">Type of the model being passed</typeparam>
        /// <param name="resourceUrl">The resource URL</param>
        /// <param name="model">The model being passed to send</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>Get the asynchronous response</returns>
        public async Task<HttpResponseMessage> PatchAsync<T>(string resourceUrl, T model, CancellationToken cancellationToken = default(CancellationToken))
        {
            StringContent content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
            // A PATCH request is built by hand and sent through SendAsync instead of a dedicated
            // helper.
            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("PATCH"), resourceUrl) { Content = content };
            return await this.httpClient.SendAsync(request, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }
        #endregion

        #region Delete

        /// <summary>
        /// Method to perform DELETE operation on given url
        /// </summary>
        /// <param name="resourceUrl">The resource URL</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>Get the asynchronous response</returns>
        public async Task<HttpResponseMessage> DeleteAsync(string resourceUrl, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await this.httpClient.DeleteAsync(resourceUrl, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }
        #endregion

        #region Authentication

        /// <summary>
        /// Add BASIC authorization to api call request header
        /// </summary>
        /// <param name="clientId">The client ID being passed</param>
        /// <param name="clientSecret">The client secret being passed</param>
        public void AddBasicAuthentication(string clientId, string clientSecret)
        {
            // Credentials are joined as "id:secret", ASCII-encoded and Base64'd, e.g. "a" and "b"
            // give "YTpi"; non-ASCII characters become '?'.
            AddAuthorizationHeader("Basic", Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(clientId + ":" + clientSecret)));
        }

        /// <summary>
        /// Add the header type and value
        /// </summary>
        /// <param name="headerType">The header type</param>
        /// <param name="headerValue">The header value</param>
        private void AddAuthorizationHeader(string headerType, string headerValue)
        {
            // Replaces any earlier Authorization header for all later requests on this shared
            // client.
            this.httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(headerType, headerValue);
        }
        #endregion
    }
}
