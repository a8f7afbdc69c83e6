/*
 * Executes HTTP requests described by remote-control messages and packs the replies back into
 * messages. ExecuteRemoteHttpRequestAsync builds an HttpRequestMessage from the message's method,
 * URL, Base64 body and "Name: value" header strings. It then sends the request through an
 * HttpClient over a static SocketsHttpHandler that every instance shares. That handler routes each
 * connection's plaintext stream through PlainHttpResponseFilterStream, which drops header lines
 * without a colon before HttpClient parses them. Any exception while building or sending comes
 * back as ErrorMessage rather than being thrown.
 */
using System.Diagnostics;
using System.Linq;
using System.Net.Security;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Utilities.Messages;

namespace Dratavo.Connect.Protocols.Utilities.RemoteControl;

public class RemoteControlHandler : IRemoteControlHandler
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Static, so the connection pool and the cookie container enabled by UseCookies are shared by
    /// every RemoteControlHandler and every request.
    /// </summary>
    private static readonly SocketsHttpHandler SocketsHttpHandler = new()
    {
        UseCookies = true,
        SslOptions = new SslClientAuthenticationOptions
        {
            RemoteCertificateValidationCallback = CertificateHandler.AllowAnyCertificate
        },
        PlaintextStreamFilter = PlainHttpResponseFilterStreamBuilder
    };

    private readonly HttpClient httpClient;

    private readonly TimeSpan requestTimeout = TimeSpan.FromSeconds(30);

    public RemoteControlHandler()
    {
        // When the 30 second timeout expires, SendAsync throws an OperationCanceledException,
        // which is handled by the dedicated catch below.
        httpClient = new HttpClient(SocketsHttpHandler)
        {
            Timeout = requestTimeout
        };
    }

    /// <summary>
    /// Sends the given remote HTTP request to the Device Web server and returns its response,
    /// or an error message if the request couldn't be created or sent.
    /// </summary>
    /// <param name="remoteHttpRequest"></param>
    /// <returns></returns>
    public async Task<RemoteHttpResponseMessage> ExecuteRemoteHttpRequestAsync(RemoteHttpRequestMessage remoteHttpRequest)
    {
        var sw = Stopwatch.StartNew();

        HttpRequestMessage request;
        try
        {
            request = new HttpRequestMessage(new HttpMethod(remoteHttpRequest.Method), remoteHttpRequest.Url);
            // A body is attached only for non-GET methods with non-empty Base64 content. A null
            // ContentBase64 throws here and ends in the error response below.
            if (remoteHttpRequest.ContentBase64.Length > 0 && request.Method != HttpMethod.Get)
            {
                var content = Convert.FromBase64String(remoteHttpRequest.ContentBase64);
                request.Content = new ByteArrayContent(content);
            }

            foreach (var header in remoteHttpRequest.Headers)
            {
                // Splits at the first colon only, so "Host: a:80" yields "Host" and " a:80".
                // Entries with no colon are skipped.
                var split = header.Split(':', 2);
                if (split.Length >= 2)
                {
                    // Names rejected as request headers, such as Content-Type, go to the content
                    // headers instead. They are lost when the request has no body.
                    if (!request.Headers.TryAddWithoutValidation(split[0], split[1]))
                    {
                        request.Content?.Headers.TryAddWithoutValidation(split[0], split[1]);
                    }
                }
            }
        }
        catch (Exception e)
        {
            var error = $"Error creating HTTP Request {remoteHttpRequest.Method} {remoteHttpRequest.Url} : {e.Message}";
            Log.Error(error, e);
            return new RemoteHttpResponseMessage { ErrorMessage = error };
        }

        Log.Debug($"Remote control took {sw.ElapsedMilliseconds}ms to deserialize HTTP request");

        try
        {
            sw.Restart();

            // The default completion option buffers the whole body before returning, so
            // ReadAsByteArrayAsync below reads from memory.
            var httpResponse = await httpClient.SendAsync(request).ConfigureAwait(false);

            Log.Debug($"Remote control took {sw.ElapsedMilliseconds}ms to wait for response from Device Web server");
            sw.Restart();

            var responeHeaders = httpResponse.Content.Headers
                .Concat(httpResponse.Headers)
                .ToDictionary(kv => kv.Key, kv => kv.Value.ToArray());

            var responseData = await httpResponse.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            return new RemoteHttpResponseMessage
            {
                StatusCode = (int)httpResponse.StatusCode,
                ContentBase64 = Convert.ToBase64String(responseData),
                Headers = responeHeaders
            };
        }
        catch (OperationCanceledException oce)
        {
            // Prefers the inner exception's message when there is one.
            var error = $"Error getting HTTP Response {request.Method} {request.RequestUri} : {oce.InnerException?.Message ?? oce.Message}";
            Log.Warn(error);
            return new RemoteHttpResponseMessage { ErrorMessage = error };
        }
        catch (Exception e)
        {
            var error = $"Error getting HTTP Response {request.Method} {request.RequestUri} : {e.InnerException?.Message ?? e.Message}";
            Log.Error(error, e);
            return new RemoteHttpResponseMessage { ErrorMessage = error };
        }
        finally
        {
            // Logs the time of whichever phase ran last: response processing on success, or the
            // wait for the send on failure.
            Log.Debug($"Remote control took {sw.ElapsedMilliseconds}ms to process http response");
        }
    }

    /// <summary>
    /// Builds the PlainHttpResponseFilterStream, that is needed to be able to identify and remove
    /// invalid headers from the HTTP responses.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="ct"></param>
    /// <returns></returns>
    private static ValueTask<Stream> PlainHttpResponseFilterStreamBuilder(SocketsHttpPlaintextStreamFilterContext context,
        CancellationToken ct)
    {
        // Called for each new connection, so every connection gets its own filter stream and
        // buffer state.
        return ValueTask.FromResult((Stream)new PlainHttpResponseFilterStream(context.PlaintextStream));
    }
}
