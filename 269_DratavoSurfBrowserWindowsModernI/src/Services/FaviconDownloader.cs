/*
 * Fetches favicon bytes over HTTP with a client that the injected factory builds for each call,
 * and turns HTTP request failures into an empty array, so a failed request looks the same as an
 * empty response.
 */
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Utils;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Services
{
    internal sealed class FaviconDownloader : IFaviconDownloader
    {
        private readonly IHttpClientFactory _httpClientFactory;

        public FaviconDownloader(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
        }

        public async Task<byte[]> DownloadFaviconAsync(string faviconUrl)
        {
            CommonUtils.ValidateParam(faviconUrl, nameof(faviconUrl));

            // The client is built for this URL and disposed when the call completes.
            using (HttpClient httpClient = _httpClientFactory.Create(faviconUrl))
            {
                try
                {
                    // An empty relative URI requests the address the factory set on the client.
                    return await httpClient.GetByteArrayAsync(string.Empty);
                }
                catch (HttpRequestException)
                {
                    // Only HttpRequestException is caught, so cancellations and timeouts still
                    // propagate.
                    return new byte[] { };
                }
            }
        }
    }
}
