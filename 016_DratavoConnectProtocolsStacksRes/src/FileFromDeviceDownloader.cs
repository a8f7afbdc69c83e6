/*
 * Streams files from devices over HTTP GET with Basic or Digest credentials and hands them back as
 * a sequence of DataFileType chunks. Both DownloadAsync overloads check the URL, take a slot from
 * a shared semaphore sized by the settings, send the request through ExecuteRequestAsync and, on
 * success, return a ChunkedResult whose Chunks lazily read the still-open response through
 * StreamDataInChunksAsync. Failures inside DownloadAsync come back as ChunkedResult values with
 * IsError set instead of being thrown. One HttpClient, semaphore and buffer size are shared by
 * every download of an instance, and CancelDownloads swaps the cancellation source that
 * GetCancellationToken hands out.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Rest.Configurations;
using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;
using Dratavo.Connect.Protocols.Utilities.Messages;

namespace Dratavo.Connect.Protocols.Stacks.Rest;

/// <summary>
/// Downloads one or more files from a device (via HTTP) and returns settings for batching. Each file is then parsed
/// on the DCM (via the local endpoint, because the file is already there) and uploaded to each tenant (SANS)
/// located on that DCM. 
/// </summary>
public class FileFromDeviceDownloader
{
    /// <summary>
    /// Result of a download attempt. On success it owns the open HTTP response that Chunks reads
    /// from, so the caller should enumerate Chunks before disposing it. On error Response and
    /// Chunks are null and Message holds the reason.
    /// </summary>
    public class ChunkedResult : IAsyncDisposable
    {
        public const string InvalidUrl    = "Invalid URL";
        public const string Unauthorized  = "Unauthorized (401) while downloading file from device.";
        public const string Timeout       = "Request timeout while downloading file from device.";

        /// <summary>
        /// Kept internal so that only this assembly can reach the live response; disposing it ends
        /// the stream behind Chunks.
        /// </summary>
        internal HttpResponseMessage Response { get; init; }
        /// <summary>
        /// Lazy sequence: no body bytes are read until it is enumerated.
        /// </summary>
        public IAsyncEnumerable<DataFileType> Chunks { get; init; }
        public string Message { get; init; }
        public bool IsError { get; init; }
        
        public async ValueTask DisposeAsync()
        {
            // Response is null for error results, hence the null-conditional call.
            Response?.Dispose();
            await Task.CompletedTask;
        }
    }

    private const             string                 DefaultFileExtension = ".dat";
    /// <summary>
    /// Logger created for the declaring type, which resolves to FileFromDeviceDownloader.
    /// </summary>
    private static readonly   ILogWrapper            Log                  = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// One client per downloader instance, so every download shares its handler, certificate
    /// callback and timeout.
    /// </summary>
    private                   HttpClient             client;
    /// <summary>
    /// Counts free download slots; each DownloadAsync call waits on it before sending its request.
    /// </summary>
    private                   SemaphoreSlim          semaphore;
    private                   int                    bufferSize { get; }
    private                   int                    maxNumberOfConcurrentDownloads { get; }
    /// <summary>
    /// Replaced by CancelDownloads after each cancel, so it is a settable property.
    /// </summary>
    private                   CancellationTokenSource _cancellationTokenSource { get; set; }

    public FileFromDeviceDownloader(FileDownloadFromDeviceSettings settings)
    {
        // Settings give the size in kilobytes; for example 64 gives 65536 bytes per read.
        bufferSize = settings.MaxBufferSizeKb * 1024;
        maxNumberOfConcurrentDownloads = settings.MaxNumberOfConcurrentDownloads;

        // Some telemetry/other semi-trustworthy sources can/will have weird or outdated certificates, so we need to
        // allow any certificate to be accepted, otherwise they get skipped.
        var handler = new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = CertificateHandler.AllowAnyCertificate
        };
        // The handler above is owned by this client from here on.
        client = new HttpClient(handler);
        client.Timeout = TimeSpan.FromSeconds(settings.FileDownloadTimeoutSeconds); // Timeout for the entire file download operation, which can take a while on slow connections and with large files.
        // Initial count equals the configured maximum, so that many requests can be in flight
        // before further callers wait.
        semaphore = new SemaphoreSlim(maxNumberOfConcurrentDownloads);
        // Source whose token GetCancellationToken returns until CancelDownloads replaces it.
        _cancellationTokenSource = new CancellationTokenSource();
    }
    
    /// <summary>
    /// Due to the larger signature change, this method is split off from the main one, to not bloat it too much.
    /// </summary>
    public async Task<ChunkedResult> DownloadAsync(RestSettings settings, RestAPI apiDefinitions, 
        ReqRespDefinition msgDefs, List<BaseParserObject> objects, CancellationToken cancellationToken)
    {
        HttpResponseMessage response = null;
        try
        {
            // Only the first URL produced from the parser objects is used; if none is produced the
            // value is null, and TryCreate then fails.
            var url = RestDataParser.GetUrl(objects, msgDefs).FirstOrDefault();
            // Relative or malformed URLs are rejected before a semaphore slot is taken.
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                Log.Error($"Invalid URL");
                return new ChunkedResult() { Response = null, IsError = true, Message = "Invalid URL", Chunks = null};
            }

            // The slot is held until the using block exits, which covers sending the request and
            // reading the headers; the returned Chunks are enumerated after the slot has been
            // released.
            using (await semaphore.LockAsync(cancellationToken))
            {
                Log.Debug($"Starting file download from {uri}");
                response = await ExecuteRequestAsync(uri, settings, apiDefinitions.AuthorizationType, cancellationToken);
                
                // Kept as a guard, since the Digest branch of ExecuteRequestAsync returns whatever
                // the extension method returns.
                if (response == null)
                {
                    Log.Error("No response from device during file download.");
                    return new ChunkedResult()
                        { Response = null, IsError = true, Message = "No response from device during file download.", Chunks = null};
                }
                
                if (!response.IsSuccessStatusCode)
                {
                    // The message is picked in order: 401, then 408, then any status of 500 or
                    // above, then a generic text with the reason phrase. For example 503 gives
                    // "Server error (503) ...", and 404 gives "Request failed with HTTP 404 (Not
                    // Found)."
                    var statusCode = (int)response.StatusCode;
                    var statusError = response.StatusCode == HttpStatusCode.Unauthorized
                        ? "Unauthorized (401) while downloading file from device."
                        : response.StatusCode == HttpStatusCode.RequestTimeout
                            ? $"Request timeout while downloading file from device."
                            : statusCode >= 500
                                ? $"Server error ({statusCode}) while downloading file from device."
                                : $"Request failed with HTTP {statusCode} ({response.ReasonPhrase}).";
                    Log.Error(statusError);
                    // No result keeps this response, so it is disposed here before returning.
                    response.Dispose();
                    return new ChunkedResult() { Response = null, IsError = true, Message = statusError, Chunks = null};
                }

                var purpose = msgDefs.Response?.LongRunningResponse?.filePurposeType;
                // A UTC timestamp to the millisecond plus .dat, because this overload has no file
                // name from the URL.
                var fileName = DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + DefaultFileExtension;
                var mediaType = response.Content.Headers.ContentType?.MediaType ?? string.Empty;
                // 14 is CSV
                var isText = msgDefs.RequestProcessing == RequestProcessingFlag.DownloadTextResponse;
                // Only builds the iterator; nothing is read until the caller enumerates Chunks.
                var chunks = StreamDataInChunksAsync(response, isText, fileName, mediaType, purpose);

                // Ownership of the response passes to the ChunkedResult, and disposing it is the
                // caller's job.
                return new ChunkedResult() { Response = response, Chunks = chunks, Message = "Started file download", IsError = false };
            }
        }
        catch (OperationCanceledException)
        {
            // HttpClient reports its own timeout as a TaskCanceledException, which lands here
            // together with caller cancellation, and both are reported as a timeout.
            Log.Warn("Request timeout while downloading file from device.");
            response?.Dispose();
            return new ChunkedResult()
                { Response = null, IsError = true, Message = "Request timeout while downloading file from device.", Chunks = null};
        }
        catch (Exception e)
        {
            Log.Error($"Unexpected error while downloading file from device: {e}");
            response?.Dispose();
            return new ChunkedResult()
                { Response = null, IsError = true, Message = $"Exception during file download: {e.Message}", Chunks = null};
        }
    }

    /// <summary>
    /// Downloads a file from the device and returns a chunked result. Used for the initial downloads from OOB devices.
    /// </summary>
    /// <param name="url"></param>
    /// <param name="settings"></param>
    /// <param name="authType"></param>
    /// <param name="msgDefs"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task<ChunkedResult> DownloadAsync(string url, RestSettings settings,
        AuthorizationType authType, ReqRespDefinition msgDefs, CancellationToken cancellationToken)
    {
        HttpResponseMessage response = null;
        // The URL is checked before the try block, so an invalid URL returns without touching the
        // semaphore.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            Log.Error($"Invalid URL");
            return new ChunkedResult() { Response = null, IsError = true, Message = "Invalid URL", Chunks = null};
        }
        
        try
        {
            using (await semaphore.LockAsync(cancellationToken))
            {
                // The slot is held until the using block exits; streaming of the body happens
                // later, through Chunks.
                Log.Debug($"Starting download for {url}");
                response = await ExecuteRequestAsync(uri, settings, authType, cancellationToken);

                if (response == null)
                {
                    Log.Error("No response from device during file download.");
                    return new ChunkedResult()
                        { Response = null, IsError = true, Message = "No response from device during file download.", Chunks = null};
                }

                // A non-success status throws HttpRequestException, which the general catch turns
                // into an "Exception during file download" result and disposes the response.
                response.EnsureSuccessStatusCode();

                var mediaType = response.Content.Headers.ContentType?.MediaType ?? string.Empty;
                // Decides text versus base64 from the media type. For example text/csv and
                // application/vnd.api+json count as text, while application/octet-stream, or no
                // Content-Type at all, counts as binary.
                var isText = !string.IsNullOrEmpty(mediaType) &&
                             (mediaType.StartsWith("text", StringComparison.OrdinalIgnoreCase) ||
                              mediaType.Equals("application/json", StringComparison.OrdinalIgnoreCase) ||
                              mediaType.Equals("application/xml", StringComparison.OrdinalIgnoreCase) ||
                              mediaType.EndsWith("+json", StringComparison.OrdinalIgnoreCase) ||
                              mediaType.EndsWith("+xml", StringComparison.OrdinalIgnoreCase));

                // Takes the last path segment, so /logs/export.csv gives export.csv, while a path
                // ending in a slash gives an empty name.
                var fileName = Path.GetFileName(uri.AbsolutePath);
                // No filename provided, so we assign an arbitrary one
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + DefaultFileExtension;
                }

                var purpose = msgDefs.Response?.LongRunningResponse?.filePurposeType;
                // Unlike the other overload, this one passes the token on, so cancelling it also
                // stops reading of the body.
                var chunks = StreamDataInChunksAsync(response, isText, fileName, mediaType, purpose, cancellationToken);
                
                return new ChunkedResult() { Response = response, Chunks = chunks, Message = "Started file download", IsError = false};
            }
        }
        catch (OperationCanceledException)
        {
            // Also reached when the HttpClient timeout expires, since that surfaces as a
            // TaskCanceledException.
            Log.Warn("File download was cancelled.");
            response?.Dispose();
            return new ChunkedResult()
                { Response = null, IsError = true, Message = "File download was cancelled.", Chunks = null};
        }
        catch (Exception e)
        {
            Log.Error($"Unexpected error while downloading file from device: {e}");
            response?.Dispose();
            return new ChunkedResult()
                { Response = null, IsError = true, Message = $"Exception during file download: {e.Message}", Chunks = null};
        }
    }
    
    public JsonNode BuildAlertBody(string eventId, string eventText)
    {
        // Timestamp uses the sortable "s" format, which has seconds resolution and no time zone
        // suffix, even though the value is UTC.
        return JsonSerializer.SerializeToNode(new NotificationMsg
        {
            EventId          = eventId,
            Timestamp        = DateTime.UtcNow.ToString("s"),
            EventDescription = eventText
        });
    }

    /// <summary>
    /// Returns the cancel token for the downloader
    /// </summary>
    public CancellationToken GetCancellationToken()
    {
        // Callers that take the token before a CancelDownloads call see it cancelled, and later
        // callers get the token of the new source.
        return _cancellationTokenSource.Token;
    }
    
    /// <summary>
    /// Cancels all file downloads from devices
    /// </summary>
    public void CancelDownloads()
    {
        Log.Warn("Cancelling all file downloads from device");
        // Only tokens taken earlier from GetCancellationToken are signalled; the next line
        // installs a fresh source so that later downloads can start.
        _cancellationTokenSource.Cancel();
        _cancellationTokenSource = new CancellationTokenSource();
    }

    private async Task<HttpResponseMessage> ExecuteRequestAsync(Uri uri, RestSettings settings,
        AuthorizationType authType, CancellationToken cancellationToken)
    {
        // The request is disposed when the method returns, after the response headers have
        // arrived.
        using var requestMessage = new HttpRequestMessage(HttpMethod.Get, uri);
        if (authType == AuthorizationType.Digest)
        {
            // Challenge handling for Digest is left to the SendWithDigestAuthAsync extension.
            return await client.SendWithDigestAuthAsync(settings.ApiKey, settings.ApiSecret, requestMessage, cancellationToken);
        }
        else // Defaults to Basic Auth
        {
            // Basic credentials are "key:secret" encoded as ASCII bytes and then base64. For
            // example key "a" and secret "b" give "a:b", which encodes as YTpi.
            var authString = settings.ApiKey + ":" + settings.ApiSecret;
            var encodedAuth = Convert.ToBase64String(Encoding.ASCII.GetBytes(authString));
            requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Basic", encodedAuth);
            // ResponseHeadersRead returns once the headers arrive and leaves the body unbuffered,
            // which is what lets StreamDataInChunksAsync stream it.
            return await client.SendAsync(requestMessage, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        }
    }
    
    /// <summary>
    /// Streams the response content in chunks. For text, emits line-boundary chunks.
    /// For binary, emits fixed-size chunks as base64.
    /// </summary>
    private async IAsyncEnumerable<DataFileType> StreamDataInChunksAsync(
        HttpResponseMessage response,
        bool isText,
        string fileName,
        string mediaType,
        FileStoreFilePurpose? purpose,
        [EnumeratorCancellation] CancellationToken ct = default)
    {
        // We dispose the stream once the file has finished downloading
        await using var stream = await response.Content.ReadAsStreamAsync(ct);

        // Rent 1 buffer for the entire download
        var pool   = ArrayPool<byte>.Shared;
        // The pool may hand back an array larger than bufferSize, and it is returned in the
        // finally block even if enumeration stops early.
        var buffer = pool.Rent(bufferSize);
        try
        {
            long offset = 0;
            // Text chunks keep the media type, while binary chunks get "base64" appended directly
            // to it, which marks Content as base64 text.
            var contentType = isText ? mediaType : mediaType + "base64";
            // One decoder for the whole stream keeps its state between calls, so a multi-byte
            // UTF-8 character split across two chunks is still decoded correctly.
            var decoder = Encoding.UTF8.GetDecoder();
            Func<byte[], int, int, string> getChunkData = isText
                ? (buf, offset, count) =>
                {
                    var chars = new char[decoder.GetCharCount(buf, offset, count)];
                    decoder.GetChars(buf, offset, count, chars, 0);
                    return new string(chars);
                }
                : (buf, offset, count) => Convert.ToBase64String(buf, offset, count);
            
            // we use a bytearraypool in the stream reading, because the server has relatively limited memory available
            // and this allows us to reduce heap pressure when streaming, keeping out of Gen2.
            // Additionally, we are not instantiating a new byte array each reading iteration this way, so we avoid reading fresh bytes from memory.
            int bytesRead;
            // Reads until at least bufferSize bytes arrive or the stream ends, without throwing at
            // the end. Only the last chunk can be shorter, a chunk may fill up to the rented
            // array's length, and a read of 0 ends the loop, so an empty body yields no chunks.
            while ((bytesRead = await stream.ReadAtLeastAsync(buffer, bufferSize, false, ct)) > 0)
            {
                // Content is built from the shared buffer before the next read overwrites it, so
                // each chunk gets its own string.
                yield return new DataFileType
                {
                    ContentIndex   = offset,
                    ContentLength  = bytesRead,
                    ContentName    = fileName,
                    ContentType    = contentType,
                    Content        = getChunkData(buffer, 0, bytesRead),
                    ContentPurpose = purpose
                };

                // ContentIndex is the byte offset in the source. With 65536-byte chunks the
                // indexes run 0, 65536, 131072 and so on.
                offset += bytesRead;
            }
        }
        finally
        {
            // Runs when enumeration finishes, throws or is disposed early, so the rented buffer
            // always goes back to the pool.
            pool.Return(buffer);
        }
    }
}
