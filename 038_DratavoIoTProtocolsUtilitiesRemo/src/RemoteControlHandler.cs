/*
 * Turns a remote request message into an HttpRequestMessage, sends it through an HttpClient, and
 * returns the status code, base64 body and headers as a response message. The static
 * SocketsHttpHandler wraps each connection's plaintext stream in PlainHttpResponseFilterStream, so
 * responses are filtered before HttpClient parses them. Failures while building or sending are
 * logged and returned as an ErrorMessage rather than thrown.
 */
namespace Dratavo.IoT.Protocols.Utilities.RemoteControl
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Reflection;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading;
    using System.Threading.Tasks;
    using Messages;

    using Dratavo.IoT.Common.Logging;

    public class RemoteControlHandler : IRemoteControlHandler
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly HttpClient httpClient;

        private readonly TimeSpan requestTimeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Static, so every instance shares one connection pool; PlaintextStreamFilter is applied
        /// to each new connection.
        /// </summary>
        private static readonly SocketsHttpHandler SocketsHttpHandler = new()
        {
            UseCookies = true,
            SslOptions = new System.Net.Security.SslClientAuthenticationOptions
            {
                RemoteCertificateValidationCallback = (object Msg, X509Certificate? Cert, X509Chain? Chain, System.Net.Security.SslPolicyErrors LocalIsNotProvided) => true
            },
            PlaintextStreamFilter = PlainHttpResponseFilterStreamBuilder
        };

        public RemoteControlHandler()
        {
            // Each instance gets its own HttpClient over the shared handler, using the 30 second
            // timeout.
            this.httpClient = new HttpClient(SocketsHttpHandler) { Timeout = this.requestTimeout };
        }

        public async Task<RemoteHttpResponseMessage> ExecuteRemoteHttpRequestAsync(RemoteHttpRequestMessage remoteHttpRequest)
        {
            var stopWatch = Stopwatch.StartNew();
            HttpRequestMessage request;
            try
            {
                request = new HttpRequestMessage(new HttpMethod(remoteHttpRequest.Method), remoteHttpRequest.Url)
                {
                };

                // Content is attached only when the base64 body is non-empty and the method is not
                // GET; invalid base64 throws and is reported by the catch below.
                if (remoteHttpRequest.ContentBase64.Length > 0 && (request.Method != HttpMethod.Get))
                {
                    var content = Convert.FromBase64String(remoteHttpRequest.ContentBase64);
                    request.Content = new ByteArrayContent(content);
                }

                foreach (var item in remoteHttpRequest.Headers)
                {
                    // Splitting at the first colon keeps values that contain colons intact;
                    // entries without a colon are skipped.
                    var headerData = item.Split(':', 2);
                    if(headerData.Length < 2)
                    {
                        continue;
                    }

                    // Headers that belong to content, such as Content-Type, are rejected by the
                    // request headers and retried on the content; if there is no content, they are
                    // dropped.
                    if (!request.Headers.TryAddWithoutValidation(headerData[0], headerData[1]))
                    {
                        request.Content?.Headers.TryAddWithoutValidation(headerData[0], headerData[1]);
                    }
                }
            }
            catch (Exception e)
            {
                var message = $"Error creating HTTP Request {remoteHttpRequest.Method} {remoteHttpRequest.Url} : {e.Message}";
                Log.Error(message, e);
                return new RemoteHttpResponseMessage
                {
                    ErrorMessage = message
                };
            }

            Log.Debug($"Remote control took {stopWatch.ElapsedMilliseconds}ms to deserialize HTTP request");

            try
            {
                stopWatch.Restart();
                var httpResponse = await this.httpClient.SendAsync(request).ConfigureAwait(false);
                Log.Debug($"Remote control took {stopWatch.ElapsedMilliseconds}ms to wait for response from Device Web server");

                stopWatch.Restart();
                // Content headers come first, then response headers, each mapped to an array of
                // its values.
                var responeHeaders = httpResponse.Content.Headers.Concat(httpResponse.Headers).ToDictionary(kv => kv.Key, kv => kv.Value.ToArray());
                var content = await httpResponse.Content.ReadAsByteArrayAsync().ConfigureAwait(false);

                return new RemoteHttpResponseMessage
                {
                    StatusCode = (int)httpResponse.StatusCode,
                    ContentBase64 = System.Convert.ToBase64String(content),
                    Headers = responeHeaders
                };
            }
            catch (OperationCanceledException ce)
            {
                // A timeout after requestTimeout arrives as an OperationCanceledException; it is
                // logged as a warning, using the inner message when one exists.
                var message = $"Error getting HTTP Response {request.Method} {request.RequestUri} : {ce.InnerException?.Message ?? ce.Message}";
                Log.Warn(message);
                return new RemoteHttpResponseMessage
                {
                    ErrorMessage = message
                };
            }
            catch (Exception e)
            {
                var message = $"Error getting HTTP Response {request.Method} {request.RequestUri} : {e.InnerException?.Message ?? e.Message}";
                Log.Error(message, e);
                return new RemoteHttpResponseMessage
                {
                    ErrorMessage = message
                };
            }
            finally
            {
                // Logs the time of whichever phase ran last, including one that failed.
                Log.Debug($"Remote control took {stopWatch.ElapsedMilliseconds}ms to process http response");
            }
        }

        /// <summary>
        /// Called once per new connection; the returned stream replaces the plaintext stream that
        /// HttpClient reads from.
        /// </summary>
        private static ValueTask<Stream> PlainHttpResponseFilterStreamBuilder(SocketsHttpPlaintextStreamFilterContext context, CancellationToken ct)
        {
            return ValueTask.FromResult<Stream>(new PlainHttpResponseFilterStream(context.PlaintextStream));
        }
    }
}
