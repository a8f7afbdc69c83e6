/*
 * Downloads files over HTTP or HTTPS for simulated devices, either in one streamed GET or in
 * ranged blocks, and either writes each file to a temporary path or reads the bytes and drops
 * them. The certificate methods check their URLs before any work starts, then start a background
 * task that passes the URLs to InstallFromUrl and reports the outcome through a callback.
 * InstallFromUrl checks each URL and calls DownloadFile, which hands ranged work to
 * PartialDownloadFile. All requests share one static HttpClient built in the static constructor,
 * and the discard paths share one static buffer. Download errors are caught, logged and returned
 * as false; the certificate methods throw ArgumentException for bad inputs.
 */
using System.Diagnostics;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Reflection;

namespace Dratavo.Connect.Simulators.Common;

using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Extensions;

public class FileDownloadHelper
{
    /// <summary>
    /// Tags every log entry with this class as its source context.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodInfo.GetCurrentMethod()!.DeclaringType!);
    /// <summary>
    /// Holds bytes read when nothing goes to disk. Its contents are never used afterwards, so one
    /// 100 MB array (1024*1024*100 bytes) is shared by every call.
    /// </summary>
    private static byte[] FileDownloadBuffer = new byte[1024 * 1024 * 100];
    /// <summary>
    /// Shared by all requests. The 30-minute client timeout is an outer bound, and each request
    /// also gets its own cancellation token from the options.
    /// </summary>
    private static HttpClient _httpClient;
    private static TimeSpan defaultHttpClientTimeoutTime = TimeSpan.FromMinutes(30);

    static FileDownloadHelper()
    {
        var _httpClientHandler = new SocketsHttpHandler();
        // Accepts a server certificate only when the platform reports no SSL policy errors.
        _httpClientHandler.SslOptions.RemoteCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) =>
            {
                return sslPolicyErrors == SslPolicyErrors.None;
            };

        _httpClient = new HttpClient(_httpClientHandler)
        {
            Timeout = defaultHttpClientTimeoutTime
        };
    }

    public static bool IsValidUrl(string url)
    {
        // Only absolute http or https URIs pass, so a relative path or an ftp URI returns false.
        var validUrl = Uri.TryCreate(url, UriKind.Absolute, out var uriResult)
                       && (uriResult.Scheme == Uri.UriSchemeHttp
                           || uriResult.Scheme == Uri.UriSchemeHttps);
        return validUrl;
    }

    public static async Task<bool> InstallFromUrl(List<string> urls, string deviceID, DownloadFileOptions options, ErrorSimulationOptions errorSimulationOptions, string messageId)
    {
        // Checked once for the whole batch; DownloadFile checks again for each URL with the same
        // message id.
        if (errorSimulationOptions.IsFailureWithtAlert(messageId))
        {
            return false;
        }

        // Starts true, so an empty list reports success.
        bool installResult = true;

        foreach (var url in urls)
        {
            // Same test as IsValidUrl, repeated here to get the parsed Uri.
            bool valid = Uri.TryCreate(url, UriKind.Absolute, out var uri)
                           && (uri.Scheme == Uri.UriSchemeHttp
                               || uri.Scheme == Uri.UriSchemeHttps);
            if (!valid)
            {
                Log.Warning("string {Url} is not a valid url", url);
            }

            // The &= always evaluates its right side, so every valid URL is still downloaded after
            // an earlier failure. The && skips the download for an invalid URL, where uri may be
            // null, and makes the whole result false.
            installResult &= (valid && await FileDownloadHelper.DownloadFile(uri, deviceID, options, errorSimulationOptions, messageId).ConfigureAwait(false));
        }

        return installResult;
    }

    public static void DownloadRootCertificate(string rootCertificate, DownloadFileOptions options, ErrorSimulationOptions errorSimulationOptions, string messageId, Func<bool, Task> callBack, string deviceId)
    {
        // Throws on the caller's thread, so bad input is reported before any background work
        // starts.
        if (!IsValidUrl(rootCertificate))
        {
            throw new ArgumentException($"string {rootCertificate} is not a valid url");
        }

        // Not awaited: the method returns at once, and the caller learns the result only through
        // callBack with true or false.
        Task.Run(async () =>
        {
            List<string> urls = new();
            urls.Add(rootCertificate);

            var sw = Stopwatch.StartNew();
            FileDownloadHelper.Log.Debug("Starting File download for {DeviceId}", deviceId);
            var success = await InstallFromUrl(urls, deviceId, options, errorSimulationOptions, messageId).ConfigureAwait(false);
            sw.Stop();

            FileDownloadHelper.Log.Debug("File download completed for {DeviceId}. Result: {Success}, Took: {Round}ms", deviceId, success ? "Success" : "Failure", sw.TotalMilliseconds().Round(3));

            if (success)
            {
                callBack.Invoke(true);
            }
            else
            {
                callBack.Invoke(false);
            }
        });
    }

    public static void DownloadClientCertificate(string clientCertificate, string clientCertificateKey, DownloadFileOptions options, ErrorSimulationOptions errorSimulationOptions, string messageId, Func<bool, Task> callBack, string deviceId)
    {
        // Both empty fails here, and exactly one empty fails the XOR check below. The URLs are
        // checked only when both are present.
        if (String.IsNullOrEmpty(clientCertificate) && String.IsNullOrEmpty(clientCertificateKey))
        {
            throw new ArgumentException("No client certificate provided");
        }

        if ((String.IsNullOrEmpty(clientCertificate) ^ String.IsNullOrEmpty(clientCertificateKey)))
        {
            throw new ArgumentException("Components are missing for client certificates");
        }

        if (!IsValidUrl(clientCertificate))
        {
            throw new ArgumentException($"string {clientCertificate} is not a valid url");
        }

        if (!IsValidUrl(clientCertificateKey))
        {
            throw new ArgumentException($"string {clientCertificateKey} is not a valid url");
        }

        Task.Run(async () =>
        {
            List<string> urls = new();
            urls.Add(clientCertificate);
            // Certificate first, then key. InstallFromUrl downloads them in this order and returns
            // true only if both succeed.
            urls.Add(clientCertificateKey);

            var sw = Stopwatch.StartNew();
            FileDownloadHelper.Log.Debug("Starting File download for {DeviceId}", deviceId);
            var success = await InstallFromUrl(urls, deviceId, options, errorSimulationOptions, messageId).ConfigureAwait(false);
            sw.Stop();

            FileDownloadHelper.Log.Debug("File download completed for {DeviceId}. Result: {Success}, Took: {Round}ms", deviceId, success ? "Success" : "Failure", sw.TotalMilliseconds().Round(3));

            if (success)
            {
                // The callback's task is awaited, so its work finishes before the background task
                // completes.
                await callBack.Invoke(true);
            }
            else
            {
                await callBack.Invoke(false);
            }
        });
    }

    public static async Task<bool> DownloadFile(Uri uri, string deviceId, DownloadFileOptions options, ErrorSimulationOptions errorSimulationOptions, string msgId, bool partialDownload = false)
    {
        // Both stay null when WriteToDisk is off, and the null fileStream then selects the discard
        // paths below.
        string tempFile = null;
        Stream fileStream = null;
        try
        {
            if (errorSimulationOptions.IsFailureWithtAlert(msgId))
            {
                return false;
            }

            if (options.SimulateFileDownloadFailure)
            {
                // Thrown rather than returned, so the simulated failure goes through the same
                // catch, logging and false result as a real one.
                throw new Exception("Simulating File Download Failure");
            }

            if (options.WriteToDisk)
            {
                tempFile = Dratavo.Connect.Common.LocalSettings.Paths.GetTempFilePath();
                // FileMode.Create truncates any existing file at that path.
                fileStream = File.Open(tempFile, FileMode.Create);
            }

            if (partialDownload)
            {
                // fileStream may be null here, in which case PartialDownloadFile reads and drops
                // the bytes.
                if (!await PartialDownloadFile(uri, deviceId, options.TimeoutHttpClientSeconds, fileStream).ConfigureAwait(false))
                {
                    throw new Exception("Partial download did not complete");
                }
            }
            else
            {
                using CancellationTokenSource? cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(options.TimeoutHttpClientSeconds));
                using HttpResponseMessage response = await _httpClient.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cancellationTokenSource.Token).ConfigureAwait(false);
                // A non-success status throws here, and the catch turns it into false. The token
                // above goes only to GetAsync, which returns once headers arrive with
                // ResponseHeadersRead; the body reads below get no token.
                response.EnsureSuccessStatusCode();
                using var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
                if (fileStream != null)
                {
                    await stream.CopyToAsync(fileStream).ConfigureAwait(false);
                }
                else
                {
                    // Reads the body to its end so the full transfer takes place, overwriting the
                    // shared buffer on each read.
                    while (await stream.ReadAsync(FileDownloadBuffer, 0, FileDownloadBuffer.Length).ConfigureAwait(false) > 0)
                    {
                        // NO-OP
                    }
                }
            }

            if (fileStream != null)
            {
                // Closed first so all data is flushed before the path is logged or deleted.
                fileStream.Close();

                FileDownloadHelper.Log.Debug("File written to {FilePath} for {DeviceId}", tempFile, deviceId);

                if (options.DeleteFileAfterWritingToDisk)
                {
                    File.Delete(tempFile);
                    FileDownloadHelper.Log.Debug("File deleted from {FilePath} for {DeviceId}", tempFile, deviceId);
                }
            }

            if (options.FileDownloadDelayMillis > 0)
            {
                FileDownloadHelper.Log.Debug("Waiting {OptionsFileDownloadDelayMillis}ms before continuing file download for {DeviceId}", options.FileDownloadDelayMillis, deviceId);
                // Applied after the transfer and any delete, so it lengthens each simulated
                // download without changing its bytes.
                await Task.Delay(options.FileDownloadDelayMillis).ConfigureAwait(false);
            }

            FileDownloadHelper.Log.Debug("Successfully downloaded {S} for {DeviceId}", uri.ToString(), deviceId);
            return true;
        }
        catch (Exception e)
        {
            // Closes a half-written temp file; the file itself stays on disk.
            fileStream?.Close();
            FileDownloadHelper.Log.Error(e, "Failed to download {S} for {DeviceId} due to exception thrown", uri.ToString(), deviceId);
        }

        return false;
    }

    public static async Task<bool> PartialDownloadFile(Uri uri, string deviceId, int httpClientTimeout, Stream? fileStream)
    {
        try
        {
            // Initialize start range and block size
            int start = 0;
            // 32 KiB per range request, shrinking to the final remainder for the last block.
            int blockSize = 1024 * 32;
            // Zero means the length is not yet known; it is set from the first response's
            // Content-Range total.
            long? fileLength = 0;

            while (true)
            {
                using var request = new HttpRequestMessage();
                request.Method = HttpMethod.Get;
                request.RequestUri = uri;
                // Range is inclusive at both ends: start 0 with blockSize 32768 asks for
                // bytes=0-32767.
                request.Headers.Add("Range", "bytes=" + start + "-" + (start + (blockSize - 1)));

                using var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(httpClientTimeout));

                // Perform request
                using HttpResponseMessage response = await _httpClient.SendAsync(request, cancellationTokenSource!.Token).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    if (fileLength == 0)
                    {
                        // A success response with no Content-Range header makes this throw, and
                        // the catch returns false.
                        fileLength = response.Content.Headers.ContentRange!.Length;
                    }

                    // Perform content read
                    if (response.Content.Headers.ContentLength != 0)
                    {
                        // Sized to the current block, so the last request reads into a smaller
                        // buffer.
                        var buffer = new byte[blockSize];
                        using var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
                        int bytesRead;
                        while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                        {
                            if (fileStream != null)
                            {
                                await fileStream.WriteAsync(buffer, 0, bytesRead).ConfigureAwait(false);
                            }
                            else
                            {
                                // With no file, the rest of this response body is read into the
                                // shared buffer and dropped, which also ends the outer read loop.
                                while (await stream.ReadAsync(FileDownloadBuffer, 0, FileDownloadBuffer.Length).ConfigureAwait(false) > 0)
                                {
                                    // NO-OP
                                }
                            }
                        }
                    }
                    else
                    {
                        // An empty body ends the loop and reports success.
                        break;
                    }

                    // Calculate starting range and check for terminating condition
                    start = start + blockSize;
                    // fileLength now holds the bytes still to fetch. For a 70000-byte file: after
                    // block one, start is 32768 and 37232 remain; after block two, start is 65536
                    // and 4464 remain, so blockSize becomes 4464; block three requests
                    // bytes=65536-69999 and leaves 0, which ends the loop.
                    fileLength -= blockSize;

                    if (fileLength < blockSize)
                    {
                        if (fileLength <= 0)
                        {
                            // Zero or less stops the loop here; the last short block makes
                            // the remainder zero on the next pass.
                            break;
                        }

                        blockSize = (int)fileLength;
                    }
                }
                else
                {
                    // Any non-success status fails the whole download at once, with no retry.
                    FileDownloadHelper.Log.Error("Failed to download File for device id {DeviceId}, error code: {ResponseStatusCode}", deviceId, response.StatusCode);
                    return false;
                }
            }
        }
        catch (Exception e)
        {
            FileDownloadHelper.Log.Error(e, "Failed to do partial download for {DeviceId} because", deviceId);
            return false;
        }

        // Reached only through a break: an empty body or no bytes left.
        return true;
    }
}
