using System;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Dratavo.Cryptography.Scep.Transport.Request;
using Dratavo.Cryptography.Scep.Transport.Response;

namespace Dratavo.Cryptography.Scep.Transport
{
    public class HttpGetTransport : Transport
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private HttpClient _httpClient;

        public HttpGetTransport(Uri url, System.Net.Http.HttpClientHandler httpClientHandler) : base(url)
        {
            _httpClient = new HttpClient(httpClientHandler);
        }

        /// <summary>
        /// Every failure up to reading the body, including cancellation, is wrapped in
        /// InvalidOperationException. A non-success status is only logged, and the body is still
        /// passed to the handler.
        /// </summary>
        public async Task<T> SendRequestAsync<T>(BaseRequest request, IScepResponseHandler<T> handler, CancellationToken cancellationToken)
        {
            byte[] content;
            string contentType;
            try
            {
                var uri = GetUrl(request.GetOperation(), request.GetMessage());
                var requestMessage = new HttpRequestMessage
                {
                    Method = HttpMethod.Get,
                    RequestUri = uri
                };
                var response = await _httpClient.SendAsync(requestMessage, HttpCompletionOption.ResponseContentRead, cancellationToken).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    Log.Warn($"Received an empty response from CA, status code: {response.StatusCode}");
                }
                content = await response.Content.ReadAsByteArrayAsync();
                // ContentType is null when the header is absent, and the resulting exception is
                // wrapped by the catch below.
                contentType = response.Content.Headers.ContentType.MediaType;
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("Failed to get response", e);
            }

            return handler.GetResponse(content, contentType);
        }

        private Uri GetUrl(Operation op, string message)
        {
            // Relies on the base URL already carrying "?operation=...". The message is appended
            // without further encoding, so callers must pass an escaped value.
            return new Uri(GetUrl(op).AbsoluteUri + "&message=" + message);
        }
    }
}
