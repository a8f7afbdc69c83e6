using System;
using System.Net.Http;

namespace Dratavo.Cryptography.Est
{
    /// <summary>
    /// Represents an EST client factory implementation.
    /// </summary>
    public class EstClientFactory : IEstClientFactory
    {
        #region Public methods

        /// <summary>
        /// Returns an EST client instance.
        /// </summary>
        /// <param name="serviceUri">
        /// The URI to be used for creation of final URI to the EST server.
        /// <para />
        /// <b>Required.</b>
        /// </param>
        /// <param name="alias">
        /// The alias identifier of the service.
        /// <para />
        /// <b>Required.</b>
        /// </param>
        /// <param name="timeout">
        /// Number of seconds until the request times out.
        /// <para />
        /// <b>Required.</b>
        /// </param>
        /// <param name="httpClientHandler">
        /// The http client handler to be used, which allows custom client certificate to be specified.
        /// <para />
        /// <b>Optional.</b>
        /// </param>
        public IEstClient GetClient(Uri serviceUri, string alias, int timeout, HttpClientHandler httpClientHandler = null)
        {
            // Each call builds a new EstClient and keeps no reference to it, so nothing is shared
            // between calls. A null handler is passed on as is.
            return new EstClient(serviceUri, alias, timeout, httpClientHandler);
        }

        /// <summary>
        /// Returns an EST client with a 120-second timeout and its own http client handler.
        /// </summary>
        public IEstClient GetClient(Uri serviceUri, string alias)
        {
            return GetClient(serviceUri, alias, 120);
        }

        #endregion
    }
}
