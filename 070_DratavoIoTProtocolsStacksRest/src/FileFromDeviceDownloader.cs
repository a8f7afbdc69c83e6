/*
 * Streams a file from a device with an HTTP GET and returns it as a sequence of chunks, each with
 * its offset, length, name and content type. A semaphore sized from the settings limits how many
 * downloads run at once. Each download also rents a pooled byte buffer, and both are released in
 * the finally block when enumeration ends, fails or is abandoned. Text responses are decoded and
 * returned as strings, and all other responses as Base64 of the raw bytes. A separate token source
 * lets callers fetch a shared token and later cancel every download holding it.
 */
using System.Buffers;
using System.Net;
using System.Net.Http.Headers;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Protocols.Stacks.Rest.Utilities;
using Dratavo.IoT.Protocols.Utilities.Messages;

namespace Dratavo.IoT.Protocols.Stacks.Rest;

public class FileFromDeviceDownloader
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType);
    private HttpClient client;
    private SemaphoreSlim semaphore;
    private int bufferSize { get; }
    private int maxNumberOfConcurrentDownloads { get; }
    private CancellationTokenSource _cancellationTokenSource { get; set; }

    public FileFromDeviceDownloader(FileDownloadFromDeviceSettings settings)
    {
        // Converts kilobytes to bytes. The default 500 gives 512000, which sizes both the rented
        // byte buffer and the char array used for text reads.
        bufferSize = settings.MaxBufferSizeKb * 1024;
        maxNumberOfConcurrentDownloads = settings.MaxNumberOfConcurrentDownloads;
        var clientHandler = new HttpClientHandler();
        client = new HttpClient(clientHandler);
        client.Timeout = TimeSpan.FromSeconds(settings.FileDownloadTimeoutSeconds);
        // The initial count equals the limit, so with the default 5 the sixth concurrent caller
        // waits in DownloadAsync until an earlier download releases its slot.
        semaphore = new SemaphoreSlim(maxNumberOfConcurrentDownloads);
        _cancellationTokenSource = new CancellationTokenSource();
    }

    public async IAsyncEnumerable<DataFileType?> DownloadAsync(string url, RestSettings settings,
        AuthorizationType authType, CancellationToken cancellationToken)
    {
        // Because this is an async iterator, the exception reaches the caller on the first
        // MoveNextAsync, not when DownloadAsync is called. This check runs before a semaphore slot
        // is taken.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            throw new ArgumentException("Url is not valid");
        }

        await semaphore.WaitAsync();
        // The pool may return an array larger than requested, and binary reads use buffer.Length,
        // so a binary chunk can exceed bufferSize.
        var buffer = ArrayPool<byte>.Shared.Rent(bufferSize);
        try
        {
            Log.Debug($"Starting download for {url}");
            using var request = new HttpRequestMessage(HttpMethod.Get, uri);
            // Digest goes through the client extension, and every other authorization type falls
            // through to Basic.
            using var response = authType switch
            {
                AuthorizationType.Digest => await client.SendWithDigestAuthAsync(settings.ApiKey, settings.ApiSecret,
                    request, cancellationToken),
                _ => await ApplySettingsAndSendAsync(settings)
            };
            // This local function captures request from the enclosing scope, and its settings
            // parameter shadows the outer one with the same value. With ResponseHeadersRead, the
            // body is streamed rather than buffered in memory.
            async Task<HttpResponseMessage> ApplySettingsAndSendAsync(RestSettings settings)
            {
                var authHeader = $"{settings.ApiKey}:{settings.ApiSecret}";
                var encodedAuthHeader = Convert.ToBase64String(Encoding.ASCII.GetBytes(authHeader));
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", encodedAuthHeader);
                return await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            }

            // A non-success status throws here, and the finally block still returns the buffer and
            // releases the slot.
            response.EnsureSuccessStatusCode();

            // Check if response is empty
            var contentLenght = response.Content.Headers.ContentLength;
            // Only a known length of zero stops the download, yielding nothing. A response without
            // Content-Length, such as a chunked one, is still read.
            if (contentLenght.HasValue && contentLenght <= 0)
            {
                Log.Error("Response for file download is empty");
                yield break;
            }

            // Determine content type
            string? contentType = response.Content.Headers.ContentType?.MediaType ?? string.Empty;

            // Check if it's text-based content (JSON, XML, text, etc.)
            bool isTextContent = !string.IsNullOrEmpty(contentType) &&
                                 (contentType.StartsWith("text", StringComparison.OrdinalIgnoreCase) ||
                                  contentType.Equals("application/json", StringComparison.OrdinalIgnoreCase) ||
                                  contentType.Equals("application/xml", StringComparison.OrdinalIgnoreCase) ||
                                  contentType.EndsWith("+json", StringComparison.OrdinalIgnoreCase) ||
                                  contentType.EndsWith("+xml", StringComparison.OrdinalIgnoreCase));

            // Extract file name from URL
            var fileName = Path.GetFileName(uri.AbsolutePath);
            // Catches a URL path ending in '/', such as /files/, where GetFileName returns an
            // empty string.
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = "download";
            }

            if (isTextContent)
            {
                // Process as text content
                await using (var contentStream = await response.Content.ReadAsStreamAsync(cancellationToken))
                {
                    // For text content, use TextReader approach
                    using var streamReader = new StreamReader(contentStream, detectEncodingFromByteOrderMarks: true);
                    // charsRead counts decoded characters, so in text chunks ContentIndex and
                    // ContentLength are character offsets, not byte offsets.
                    char[] charArray = new char[bufferSize];
                    var length = 0L;
                    int charsRead;
                    while ((charsRead = await streamReader.ReadAsync(charArray, 0, charArray.Length)) > 0)
                    {
                        var content = new string(charArray, 0, charsRead);
                        // If every read fills the 512000-char array, a 1200000-char file yields
                        // chunks at 0, 512000 and 1024000, with lengths 512000, 512000 and 176000.
                        var chunk = new DataFileType
                        {
                            ContentIndex = length,
                            ContentLength = charsRead,
                            ContentName = fileName!,
                            ContentType = contentType!,
                            Content = content
                        };
                        // Execution pauses here until the consumer asks for the next chunk. The
                        // semaphore slot and the rented buffer stay held while the caller
                        // processes each chunk.
                        yield return chunk;
                        length += charsRead;
                    }
                }
            }
            else
            {
                // Process as binary content with Base64 encoding
                await using (var contentStream = await response.Content.ReadAsStreamAsync(cancellationToken))
                {
                    var length = 0L;
                    int bytesRead;
                    while ((bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) >
                           0)
                    {
                        // Each chunk is encoded on its own and may end in padding, so consumers
                        // must decode chunks separately before joining the bytes. ContentLength
                        // counts raw bytes, not Base64 characters.
                        string base64String = Convert.ToBase64String(buffer, 0, bytesRead);
                        // The content type gets "base64" appended with no separator. For example,
                        // application/octet-stream becomes application/octet-streambase64, and an
                        // empty type becomes just base64.
                        var chunk = new DataFileType
                        {
                            ContentIndex = length,
                            ContentLength = bytesRead,
                            ContentName = fileName!,
                            ContentType = $"{contentType}base64",
                            Content = base64String
                        };
                        yield return chunk;
                        length += bytesRead;
                    }
                }
            }
        }
        finally
        {
            // Runs on completion, on an exception, or when the consumer disposes the enumerator
            // early. Because clearArray is false, this download's bytes stay in the pooled array.
            ArrayPool<byte>.Shared.Return(buffer, clearArray: false);
            semaphore.Release();
        }
    }

    public JsonNode BuildAlertBody(string eventId, string eventText)
    {
        // The timestamp uses local time, and ToShortDateString keeps only the date in the current
        // culture's short format, dropping the time of day.
        var now = DateTime.Now;
        var data = new NotificationMsg()
        {
            EventId = eventId,
            Timestamp = now.ToShortDateString(),
            EventDescription = eventText
        };
        var node = JsonSerializer.SerializeToNode(data);
        return node!;
    }

    /// <summary>
    /// Returns the current source's token. After CancelDownloads, tokens fetched earlier stay
    /// cancelled, so callers must fetch a new token for new downloads.
    /// </summary>
    public CancellationToken GetCancellationToken()
    {
        return _cancellationTokenSource.Token;
    }

    /// <summary>
    /// Cancel all current file downloads from device
    /// </summary>
    public void CancelDownloads()
    {
        Log.Warn("Cancelling all file downloads from device");

        // Get old cts which will trigger exceptions in current downloads and create a new one which will be passed
        // to new downloads. This allows for future downloads to work as well
        _cancellationTokenSource.Cancel();
        _cancellationTokenSource = new CancellationTokenSource();
    }
}
