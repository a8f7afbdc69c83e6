using System;
using System.Net.Http;

namespace Dratavo.Cryptography.Est
{
    public interface IEstClientFactory
    {
        /// <summary>
        /// Timeout units are defined by the implementation; the handler may be null.
        /// </summary>
        IEstClient GetClient(Uri serviceUri, string alias, int timeout, HttpClientHandler httpClientHandler = null);

        /// <summary>
        /// A client with the implementation's own timeout and handler.
        /// </summary>
        IEstClient GetClient(Uri serviceUri, string alias);
    }
}
