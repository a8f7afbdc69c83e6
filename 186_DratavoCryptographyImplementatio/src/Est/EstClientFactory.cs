using System;
using System.Net.Http;
using Dratavo.Cryptography.Est;

namespace Dratavo.Cryptography.Implementation.Est
{
    /// <summary>
    /// Factory for creating instances of <see cref="IEstClient"/>.  
    /// </summary>
    public class EstClientFactory : IEstClientFactory
    {
        /// <summary>
        /// Each call builds a new client, so the URI and alias are checked here and can throw the
        /// constructor's argument exceptions.
        /// </summary>
        public IEstClient GetClient(Uri serviceUri, string alias)
        {
            return new EstClient(serviceUri, alias);
        }

        /// <summary>
        /// A custom timeout or handler needs the base library's client, which takes both.
        /// </summary>
        public IEstClient GetClient(Uri serviceUri, string alias, int timeout, HttpClientHandler httpClientHandler = null)
        {
            return new Dratavo.Cryptography.Est.EstClientFactory().GetClient(serviceUri, alias, timeout, httpClientHandler);
        }
    }
}
