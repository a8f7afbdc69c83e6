using System;
using System.Net.Http;

namespace Dratavo.Cryptography.Est
{
    /// <summary>
    /// Creates a new EstClient, and with it a new HttpClient, on every call. A null handler makes
    /// the client create its own.
    /// </summary>
    public class EstClientFactory : IEstClientFactory
    {
        /// <summary>
        /// Gets a new EstClient.
        /// </summary>
        /// <param name="serviceUri">
        /// The uri to the EST server (It's HTTPS based).
        /// </param>
        /// <param name="alias">
        /// The EST alias.
        /// </param>
        /// <param name="timeout">
        /// The http request connection timeout value in seconds.
        /// </param>
        /// <returns>An EstClient instance.</returns>
        public IEstClient GetClient(Uri serviceUri, string alias, int timeout, HttpClientHandler httpClientHandler = null)
        {
            return new EstClient(serviceUri, alias, timeout, httpClientHandler);
        }
    }
}
