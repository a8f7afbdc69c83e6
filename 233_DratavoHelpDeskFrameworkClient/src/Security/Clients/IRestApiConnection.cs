namespace Dratavo.HelpDesk.Framework.Security.Clients
{
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Dratavo.HelpDesk.Framework.Security.Models;

    /// <summary>
    /// A connection to one REST API: requests go to its end points by name, with the token applied last.
    /// Query parameters and path arguments are sent as given: callers escape them where needed.
    /// </summary>
    public interface IRestApiConnection : IDisposable
    {
        IRestApiConfig RestApiConfig { get; }

        ApiClient ApiClient { get; }

        /// <summary>
        /// Headers added to every request.
        /// </summary>
        IDictionary<string, IEnumerable<string>> DefaultHeadersDictionary { get; }

        /// <summary>
        /// Every later request carries the token as its Authorization header.
        /// </summary>
        void ApplyToken(string token, string scheme = "Bearer");

        Uri BuildRequestUri(string endPointName, IDictionary<string, object> parms = null, params string[] args);

        /// <summary>
        /// Sends the request (its URI relative to the base URI) with the connection's token and default headers.
        /// </summary>
        Task<HttpResponseMessage> SendAsync(HttpRequestMessage request);

        Task<HttpResponseMessage> HttpGetAsync(string endPointName, IDictionary<string, object> parms = null, params string[] args);

        Task<HttpResponseMessage> HttpDeleteAsync(string endPointName, IDictionary<string, object> parms = null, params string[] args);

        Task<HttpResponseMessage> HttpPostAsync(string endPointName, HttpContent content = null, IDictionary<string, object> parms = null, params string[] args);

        Task<HttpResponseMessage> HttpPutAsync(string endPointName, HttpContent content = null, IDictionary<string, object> parms = null, params string[] args);

        /// <summary>
        /// Posts the value as JSON.
        /// </summary>
        Task<HttpResponseMessage> HttpPostJsonAsync<T>(string endPointName, T value, IDictionary<string, object> parms = null, params string[] args);

        /// <summary>
        /// Puts the value as JSON.
        /// </summary>
        Task<HttpResponseMessage> HttpPutJsonAsync<T>(string endPointName, T value, IDictionary<string, object> parms = null, params string[] args);
    }

    /// <summary>
    /// The HTTP client of a connection.
    /// </summary>
    public class ApiClient
    {
        public ApiClient(HttpClient httpClient)
        {
            HttpClient = httpClient;
        }

        public HttpClient HttpClient { get; private set; }
    }
}
