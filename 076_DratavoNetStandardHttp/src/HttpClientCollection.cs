using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Dratavo.NetStandard.Http
{
    /// <summary>
    /// A collection of <see cref="HttpClient"/>'s.
    /// </summary>
    /// <typeparam name="T">The key type for identifying each client.</typeparam>
    public sealed class HttpClientCollection<T> : IDisposable
    {
        /// <summary>
        /// Creates a new instance of the <see cref="HttpClientCollection{T}"/> class.
        /// HttpClient's are created using the default constructor.
        /// </summary>
        public HttpClientCollection() : this(_ => new HttpClient()) { }
        private readonly Func<T, HttpClient> _httpClientFactory;
        /// <summary>
        /// Each client sits behind a Lazy so that when two threads call GetOrAdd for the same new
        /// key, only the Lazy that wins the race is stored, and only it ever runs the factory.
        /// </summary>
        private ConcurrentDictionary<T, Lazy<HttpClient>> _httpClients = new ConcurrentDictionary<T, Lazy<HttpClient>>();
        /// <summary>
        /// Creates a new instance of the <see cref="HttpClientCollection{T}"/> class.
        /// </summary>
        /// <param name="httpClientFactory">A setter for configuring constructed HttpClient's.</param>
        public HttpClientCollection(Func<T, HttpClient> httpClientFactory)
        {
            _httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
        }
        /// <summary>
        /// Gets the HttpClient identified by the given key.
        /// </summary>
        /// <param name="key">The key identifier.</param>
        public HttpClient this[T key] => _httpClients.GetOrAdd(key, _ => new Lazy<HttpClient>(() => _httpClientFactory(key))).Value;
        /// <inheritdoc/>
        public void Dispose()
        {
            // The dictionary is swapped out before disposal, so calls to the indexer that arrive
            // later build new clients in the fresh dictionary.
            var httpClients = _httpClients;
            _httpClients = new ConcurrentDictionary<T, Lazy<HttpClient>>();
            Task.WaitAll(httpClients.Values.Select(client => Task.Factory.StartNew(() => {
                // Checking IsValueCreated skips keys whose client was never built; reading Value
                // there would run the factory just to dispose its result.
                if (client.IsValueCreated) {
                    client.Value?.Dispose();
                }
            })).ToArray());
        }
    }
}
