using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Dratavo.ERG.Infrastructure
{
    /// <summary>
    /// The HTTP calls the device-sync code makes to the other proxy servers.
    /// </summary>
    public interface IHttpClient : IDisposable
    {
        HttpRequestHeaders DefaultRequestHeaders { get; }
        Task<HttpResponseMessage> PostAsync(string requestUri, HttpContent content);
        Task<HttpResponseMessage> GetAsync(string url);
        Task<HttpResponseMessage> PostAsJsonAsync<Tin>(string url, Tin parameter);
    }
}
