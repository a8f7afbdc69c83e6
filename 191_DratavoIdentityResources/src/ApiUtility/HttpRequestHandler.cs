/*
 * Wraps one HttpClient that sends JSON to a single service base address and returns each response
 * body deserialized as T. Every verb method builds its relative URL through GetUrl, sends on the
 * shared client, and treats both a non-success status and 204 No Content as failure. On failure it
 * either refreshes the token once and calls itself again, or throws the exception that
 * ExceptionHandler builds from the response. The refresh path works through CheckForRefreshToken,
 * which raises the expiry event, swaps the bearer header on the shared client and bumps
 * retryCounter so the recursive retry cannot repeat.
 */
using Newtonsoft.Json;
using Dratavo.Identity.Resources.Events;
using Dratavo.Identity.Resources.Exceptions;
using Dratavo.Identity.Resources.Extensions;
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Identity.Resources.ApiUtility
{
    public class HttpRequestHandler<T> : IDisposable where T : class
    {
        private bool disposed = false;
        private HttpClient httpClient = null;
        private readonly string serviceHostAddress;
        private readonly string servicehostAddressSuffix;
        private readonly string jsonMediaType = "application/json";
        private string accessToken = null;
        /// <summary>
        /// Only CheckForRefreshToken increments this, and nothing resets it. Once one refresh has
        /// happened, any later 401 on this instance goes straight to the exception.
        /// </summary>
        private int retryCounter;
        private AccessTokenRefreshHandler accessTokenRefreshHandler;

        /// <summary>
        /// The addresses and refresh handler are stored before validation, so a throw leaves a
        /// half-built object. An empty base address is reported ahead of an empty token, and the
        /// exception message is just the parameter name.
        /// </summary>
        public HttpRequestHandler(string serviceBaseAddress, string serviceHostAddressSuffix, AccessTokenRefreshHandler accessTokenRefreshHandler, string accessToken, string apiVersion = "1.0")
        {
            serviceHostAddress = serviceBaseAddress;
            servicehostAddressSuffix = serviceHostAddressSuffix;
            this.accessTokenRefreshHandler = accessTokenRefreshHandler;
            if (string.IsNullOrEmpty(serviceBaseAddress))
            {
                throw new ArgumentException("serviceBaseAddress");
            }
            else if (string.IsNullOrEmpty(accessToken))
            {
                throw new ArgumentException("accessToken");
            }
            this.accessToken = accessToken;
            // The client must exist before the version and bearer headers can be set on it. Both
            // helpers are extensions on HttpClient from the Extensions namespace.
            httpClient = MakeHttpClient(serviceBaseAddress);
            httpClient.SetVersionHeader(apiVersion);
            httpClient.SetBearerToken(accessToken);
        }

        /// <summary>
        /// Virtual so a subclass can supply its own client. It also assigns the field itself,
        /// besides returning the client to the constructor.
        /// </summary>
        protected virtual HttpClient MakeHttpClient(string serviceBaseAddress)
        {
            httpClient = new HttpClient();
            httpClient.BaseAddress = new Uri(serviceBaseAddress);
            httpClient.DefaultRequestHeaders.Accept
                      .Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse(jsonMediaType));
            httpClient.DefaultRequestHeaders.AcceptEncoding.Add(System.Net.Http.Headers.StringWithQualityHeaderValue.Parse("gzip"));
            httpClient.DefaultRequestHeaders.AcceptEncoding.Add(System.Net.Http.Headers.StringWithQualityHeaderValue.Parse("defalte"));
            return httpClient;
        }
        public async Task<T> GetAsync(string resourceUrl = null, CancellationToken cancellationToken = (default(CancellationToken)))
        {
            var response = await httpClient.GetAsync(GetUrl(resourceUrl), cancellationToken).ConfigureAwait(false);
            // A 204 is routed into this branch, so an empty body is never handed to the JSON
            // reader. Instead it ends in the exception below.
            if (!response.IsSuccessStatusCode || response.StatusCode == System.Net.HttpStatusCode.NoContent)
            {
                if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized && retryCounter < 1)
                {
                    // The header is replaced before the recursive call, so the retry goes out with
                    // the new token. Because the counter is now 1, a second 401 in the retry skips
                    // this branch and throws.
                    CheckForRefreshToken(response);
                    return await GetAsync(resourceUrl, cancellationToken);
                }               
                throw ExceptionHandler.CreateExceptionFromResponseErrors(response);
            }

            return await response.Content.ReadAsJsonAsync<T>();
        }

        public async Task<T> PostAsync<T2>(string resourceUrl, T2 model, CancellationToken cancellationToken = (default(CancellationToken))) where T2 : class
        {
            // The model is serialized with Newtonsoft defaults and sent as UTF-8 JSON.
            var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
            var response = await httpClient.PostAsync(GetUrl(resourceUrl), content, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode || response.StatusCode == System.Net.HttpStatusCode.NoContent)
            {
                // Only POST maps 503 and 504 to a dedicated exception, and it does this before the
                // 401 check.
                if (response.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable || response.StatusCode == System.Net.HttpStatusCode.GatewayTimeout)
                {
                    // A Retry-After given as a delta, such as 30 seconds, yields 30. A header
                    // given as a date, or no header at all, yields 0.
                    var retryAfter = response.Headers.RetryAfter?.Delta.HasValue == true ? Convert.ToInt32(response.Headers.RetryAfter.Delta.Value.TotalSeconds) : 0;
                    throw new ServiceNotAvailableException("DRATAVO Identity is unavailable.", (int)response.StatusCode, retryAfter);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized && retryCounter < 1)
                {
                    CheckForRefreshToken(response);
                    return await PostAsync(resourceUrl, model, cancellationToken);
                }
                throw ExceptionHandler.CreateExceptionFromResponseErrors(response);
            }
            return await response.Content.ReadAsJsonAsync<T>();
        }
        
        public async Task<T> PutAsync<T2>(string resourceUrl, T2 model, CancellationToken cancellationToken = (default(CancellationToken))) where T2 : class
        {
            var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
            var response = await httpClient.PutAsync(GetUrl(resourceUrl), content, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode || response.StatusCode == System.Net.HttpStatusCode.NoContent)
            {
                if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized && retryCounter < 1)
                {
                    CheckForRefreshToken(response);
                    return await this.PutAsync(resourceUrl, model, cancellationToken);
                }
                throw ExceptionHandler.CreateExceptionFromResponseErrors(response);
            }
            return await response.Content.ReadAsJsonAsync<T>();
        }

        public async Task<T> PatchAsync<T2>(string resourceUrl, T2 model, CancellationToken cancellationToken = (default(CancellationToken))) where T2 : class
        {
            var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
            // PATCH has no convenience method on the client here, so the request message is built
            // by hand with the method name and sent through SendAsync.
            var httpContent = new HttpRequestMessage(new HttpMethod("PATCH"), GetUrl(resourceUrl)) { Content = content };
            var response = await httpClient.SendAsync(httpContent);
            if (!response.IsSuccessStatusCode || response.StatusCode == System.Net.HttpStatusCode.NoContent)
            {
                if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized && retryCounter < 1)
                {
                    CheckForRefreshToken(response);
                    return await this.PatchAsync(resourceUrl, model, cancellationToken);
                }
                throw ExceptionHandler.CreateExceptionFromResponseErrors(response);
            }
            return await response.Content.ReadAsJsonAsync<T>();
        }

        public async Task<T> DeleteAsync(string resourceUrl, CancellationToken cancellationToken = (default(CancellationToken)))
        {
            // Whatever comes back as a success is still read as JSON into T. A DELETE answered
            // with 204 therefore lands in the error path.
            var response = await httpClient.DeleteAsync(GetUrl(resourceUrl), cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode || response.StatusCode == System.Net.HttpStatusCode.NoContent)
            {
                if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized && retryCounter < 1)
                {
                    CheckForRefreshToken(response);
                    return await DeleteAsync(resourceUrl, cancellationToken);
                }
                throw ExceptionHandler.CreateExceptionFromResponseErrors(response);
            }
            return await response.Content.ReadAsJsonAsync<T>();
        }

        /// <summary>
        /// With suffix "v1" and resourceUrl "users" the result is "v1/users", relative to
        /// BaseAddress. With an empty suffix the URL passes through unchanged. A null resourceUrl
        /// with a suffix concatenates to "v1/".
        /// </summary>
        private string GetUrl(string resourceUrl)
        {
            if (string.IsNullOrEmpty(servicehostAddressSuffix))
                return resourceUrl;
            else
                return servicehostAddressSuffix + "/" + resourceUrl;
        }

        /// <summary>
        /// The status is checked again here, so calling this on any other status changes nothing.
        /// </summary>
        private void CheckForRefreshToken(HttpResponseMessage httpResponseMessage)
        {
            if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                this.retryCounter += 1;
                // The event receives this string by reference. Whatever a subscriber writes into
                // it becomes the new token, and if nothing writes it, the bearer header is set
                // from the empty string.
                var accessTokenValue = string.Empty;
                this.accessTokenRefreshHandler.RaiseTokenExpiredEvent(ref accessTokenValue);
                this.accessToken = accessTokenValue;
                httpClient.SetBearerToken(this.accessToken);
            }
        }

        #region IDisposable Methods

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The flag makes repeated Dispose calls harmless. The single &amp; evaluates both
        /// operands, which has the same effect here as &amp;&amp; would.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposed & disposing)
            {
                if (httpClient != null)
                {
                    var disposableHttpClient = this.httpClient;
                    // The field is cleared before disposal, so later code that checks for null
                    // sees the client as gone.
                    this.httpClient = null;
                    disposableHttpClient.Dispose();
                }

                disposed = true;
            }
        }
        #endregion
    }
}
