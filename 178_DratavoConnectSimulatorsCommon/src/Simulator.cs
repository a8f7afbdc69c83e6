/*
 * Base class for device simulators that saves and loads their state and fetches files over HTTP.
 * Each instance saves through a SimulatorPersister, which is set by the JSON constructor or by
 * LoadSimulatorFromFileAsync. Static helpers save or load many simulators in parallel, and a
 * directory load deletes any file that fails to load. Downloads share one static HttpClient and
 * either use a single GET or a run of HTTP Range requests. The certificate methods check the URLs
 * first, then call InstallFromUrl on a background task and report its combined result through a
 * callback.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Extensions;
using LocalSettings = Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Simulators.Common.JsonExtensions;
using Random = System.Random;

namespace Dratavo.Connect.Simulators.Common;

public abstract class Simulator
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType!);

    /// <summary>
    /// Scratch buffer of 104857600 bytes (100 MiB), shared by every download, that response bytes
    /// are read into and dropped when no file stream is given; its contents are never read back, so
    /// concurrent downloads overwriting it does not matter.
    /// </summary>
    private static byte[]                   FileDownloadBuffer;
    private        SimulatorPersister _persister;
    /// <summary>
    /// Scales parallelism with the machine: with 8 logical processors GetParallelOptions allows 8 *
    /// 4 = 32 concurrent bodies.
    /// </summary>
    private const int                     PARALLEL_MULTIPLIER = 4;
#pragma warning disable SYSLIB0014
    /// <summary>
    /// One client is shared by all simulators and downloads, so connections are pooled; each
    /// request also passes its own shorter cancellation token.
    /// </summary>
    private static HttpClient       _httpClient;
#pragma warning restore SYSLIB0014
    private static TimeSpan         defaultHttpClientTimeoutTime;

    static Simulator()
    {
        FileDownloadBuffer = new byte[104857600];
        // Thirty minutes is the outer limit for every request on the shared client;
        // DownloadFileOptions.TimeoutHttpClientSeconds sets the per-call limit through a token.
        defaultHttpClientTimeoutTime = TimeSpan.FromMinutes(30);
        var httpClientHandler = new SocketsHttpHandler();
        _httpClient = new HttpClient(httpClientHandler)
        {
            Timeout = defaultHttpClientTimeoutTime,
        };
    }

    public abstract void SendDeviceErrorConditionAlert();
    
    /// <summary>
    /// Represents the device identifier.
    /// </summary>
    [JsonPropertyName("DeviceId")]
    [JsonRequired]
    [DisallowNull("DeviceId")]
    public string deviceId { get; init; }
    
    
 
    /// <summary>
    /// Represents the firmware version.
    /// </summary>
    [JsonPropertyName("FirmwareVersion")]
    [DisallowNull("FirmwareVersion")]
    public string firmwareVersion { get; set; } = "1.0";

   

    /// <summary>
    /// Gives a fresh random GUID as the device id but creates no persister, so saving such an
    /// instance only reaches the logged error in PersistSimulatorAsync.
    /// </summary>
    protected Simulator()
    {
        deviceId = Guid.NewGuid().ToString();
    }

    /// <summary>
    /// Used by deserialization; the persister is built from the device id and name so that later
    /// saves go back to the same state.
    /// </summary>
    [JsonConstructor]
    protected Simulator(string deviceId, string name)
    {
        this.deviceId = deviceId;
        _persister    = new(deviceId, name);
    }

    /// <summary>
    /// Catches and logs every failure, so callers of the save methods never see an exception from
    /// persisting.
    /// </summary>
    private async Task PersistSimulatorAsync(bool useNewtonSoft)
    {
        try
        {
           await _persister.SaveToFileAsync(this, useNewtonSoft).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            Log.Error(e, $"Could not save simulator state");
        }
    }

    public void SaveSimulatorToFile(bool useNewtonSoft = true)
    {
        // Fire and forget: the method returns before the save starts or finishes, and the caller
        // cannot await its completion.
        _ = Task.Run(async () =>
        {
            await PersistSimulatorAsync(useNewtonSoft).ConfigureAwait(false);
        });
    }

    public static void SaveSimulatorsToFile(IEnumerable<Simulator> simulators, bool useNewtonSoft = true)
    {
        try
        {
            var options = GetParallelOptions();
            // The async lambda is bound as an Action, so ForEach does not wait for the awaited
            // saves; PersistSimulatorAsync's own catch logs their errors, not the catch below.
            Parallel.ForEach(simulators, options, async simulator =>
            {
                await simulator.PersistSimulatorAsync(useNewtonSoft).ConfigureAwait(false);
            });
        }
        catch (Exception e)
        {
            Log.Error(e, "Could not save simulator states");
        }
    }

    /// <summary>
    /// Returns whatever the persister loads, which may be null; a loaded simulator gets this
    /// persister attached so its later saves write to the same place.
    /// </summary>
    public static async Task<T> LoadSimulatorFromFileAsync<T>(string deviceId, string name, bool useNewtonSoft) where T : Simulator
    {
        var persister = new SimulatorPersister(deviceId, name);
        var simulator = await persister.LoadFromFileAsync<T>(useNewtonSoft).ConfigureAwait(false);
        if (simulator is not null)
        {
            simulator._persister = persister;
        }

        return simulator;
    }

    public static List<T> LoadSimulatorsFromDir<T>(string name, bool useNewtonSoft = true) where T : Simulator
    {
        var sims = new ConcurrentBag<T>();
        var path = Path.Combine(LocalSettings.Paths.GetSimulatorsStatePath(), name);
        try
        {
            var options = GetParallelOptions();

            // Each file name in the folder is used as the device id. The async load is blocked on
            // inside the parallel body, and a null result counts as a bad file and deletes it.
            Parallel.ForEach(Directory.GetFiles(path), options, file =>
            {
                var task = LoadSimulatorFromFileAsync<T>(Path.GetFileName(file), name, useNewtonSoft);
                task.Wait();

                if (task.Result is not null)
                {
                    sims.Add(task.Result);
                }
                else
                {
                    Log.Debug("deleting bad file {File}", file);
                    File.Delete(file);
                }
            });
        }
        catch (DirectoryNotFoundException)
        {
            Log.Warning("Simulator state directory not found: {DirPath}", path);
        }
        catch (Exception e)
        {
            // Other errors end the loop; the list still holds the simulators added before the
            // failure.
            Log.Error(e.ToString());
        }

        return sims.ToList();
    }

    public static async Task<bool> DownloadFile(Uri uri, string deviceId, DownloadFileOptions options, bool partialDownload = false)
    {
        Stream fileStream = null;
        string tempFile = null;
        try
        {
            // Goes straight to the catch below, so the method logs and returns false without any
            // network call.
            if (options.SimulateFileDownloadFailure)
            {
                throw new Exception("Simulating File Download Failure");
            }
            // With WriteToDisk off, fileStream stays null and the body is read into
            // FileDownloadBuffer and discarded.
            if (options.WriteToDisk)
            {
                tempFile = LocalSettings.Paths.GetTempFilePath();
                fileStream = File.Open(tempFile, FileMode.Create);
            }
            if (partialDownload)
            {
                if (!await PartialDownloadFile(uri, deviceId, options.TimeoutHttpClientSeconds, fileStream).ConfigureAwait(false))
                {
                    throw new Exception("Partial file download failed");
                }
            }
            else
            {
                // The timeout token is passed only to GetAsync, the call that sends the request
                // and waits for the headers.
                using var tokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(options.TimeoutHttpClientSeconds));
                // ResponseHeadersRead makes the body stream as it is read instead of being
                // buffered whole in memory first.
                using var responseMessage = await _httpClient.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, tokenSource.Token).ConfigureAwait(false);
                responseMessage.EnsureSuccessStatusCode();
                using var readAsStreamAsync = await responseMessage.Content.ReadAsStreamAsync().ConfigureAwait(false);

                if (fileStream is not null)
                {
                    await readAsStreamAsync.CopyToAsync(fileStream).ConfigureAwait(false);
                }
                else
                {
                    while (await readAsStreamAsync.ReadAsync(FileDownloadBuffer, 0, FileDownloadBuffer.Length).ConfigureAwait(false) > 0);
                }
            }

            // The stream is closed before the optional delete, so the file is no longer open when
            // it is removed.
            if (fileStream is not null)
            {
                fileStream.Close();
                Log.Debug("File written to {FilePath} for {DeviceId}", tempFile, deviceId);
                if (options.DeleteFileAfterWritingToDisk)
                {
                    File.Delete(tempFile);
                    Log.Debug("File deleted from {FilePath} for {DeviceId}", tempFile, deviceId);
                }
            }

            // The delay runs only after a successful transfer and adds to the time the caller
            // waits for true.
            if (options.FileDownloadDelayMillis > 0)
            {
                Log.Debug(
                    "Waiting {OptionsFileDownloadDelayMillis}ms before continuing file download for {DeviceId}",
                    options.FileDownloadDelayMillis,
                    deviceId);
                await Task.Delay(options.FileDownloadDelayMillis).ConfigureAwait(false);
            }

            Log.Debug("Successfully downloaded {S} for {DeviceId}", uri.ToString(), deviceId);

            return true;
        }
        catch (Exception e)
        {
            // Closes the open temp file on any failure; the method turns every exception into a
            // false result.
            fileStream?.Close();
            Log.Error(e, "Failed to download {S} for {DeviceId} due to exception thrown", uri.ToString(), deviceId);
            return false;
        }
    }
    
    /// <summary>
    /// Fetches the resource as a run of Range requests. Example with a total size of 70000:
    /// bytes=0-32767 sets remainingSize to 70000, then 37232 remain; bytes=32768-65535 leaves 4464,
    /// which shrinks the chunk; bytes=65536-69999 leaves 0, which ends the loop.
    /// </summary>
    public static async Task<bool> PartialDownloadFile(Uri uri, string deviceId, int httpClientTimeout, Stream fileStream)
    {
        try
        {
            var start      = 0;
            var bufferSize = 32768;
            // Zero means the total size is not yet known; the first successful response replaces
            // it.
            long? remainingSize = 0L;

            while(true)
            {
                using var httpWebRequest = new HttpRequestMessage();
                httpWebRequest.Method     = HttpMethod.Get;
                httpWebRequest.RequestUri = uri;

                // The range end is inclusive, so start + bufferSize - 1 asks for exactly
                // bufferSize bytes.
                httpWebRequest.Headers.Add("Range", "bytes=" + start + "-" + (start + (bufferSize - 1)));

                using var tokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(httpClientTimeout));
                using var httpResponseMessage = await _httpClient.SendAsync(httpWebRequest, tokenSource.Token).ConfigureAwait(false);

                if(httpResponseMessage.IsSuccessStatusCode)
                {
                    // Takes the total length from the first response's Content-Range header and
                    // keeps it after that, counting it down by each chunk.
                    remainingSize = remainingSize == 0 ? httpResponseMessage.Content.Headers.ContentRange.Length : remainingSize;
                    // An empty body ends the download as a success.
                    if (httpResponseMessage.Content.Headers.ContentLength == 0)
                    {
                        return true;
                    }
                    
                    var    buffer = new byte[bufferSize];
                    using (var saveSteam = await httpResponseMessage.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    {
                        int bytesRead;
                        while ((bytesRead = await saveSteam.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                        {
                            // When no file is given, the first read still goes into buffer and the
                            // inner loop drains the rest of this response into the shared scratch
                            // buffer.
                            if (fileStream is not null)
                            {
                                await fileStream.WriteAsync(buffer, 0, bytesRead).ConfigureAwait(false);
                            }
                            else
                            {
                                while (await saveSteam.ReadAsync(FileDownloadBuffer, 0, FileDownloadBuffer.Length).ConfigureAwait(false) > 0);
                            }
                        }
                    }

                    start += bufferSize;
                    // The count falls by the size requested, not by bytesRead, so it assumes the
                    // server sent the full range.
                    remainingSize = remainingSize - bufferSize;

                    // A last chunk smaller than bufferSize shrinks the next range to exactly the
                    // remaining bytes.
                    if (remainingSize < bufferSize)
                    {
                        if (remainingSize <= 0)
                        {
                            break;
                        }
                        else
                        {
                            bufferSize = (int) remainingSize;
                        }
                    }                  
                }
                else
                {
                    // Any non-success status on any chunk stops the whole download with false.
                    Log.Error(
                        "Failed to download File for device id {DeviceId}, error code: {ResponseStatusCode}",
                        deviceId,
                        httpResponseMessage.StatusCode);
                    return false;
                }
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to do partial download for {DeviceId} due to exception thrown", deviceId);
            return false;
        }

        return true;
    }

    private static ParallelOptions GetParallelOptions()
    {
        return new()
        {
            MaxDegreeOfParallelism = Environment.ProcessorCount * PARALLEL_MULTIPLIER
        };
    }
    
    public bool IsValidUrl(string url)
    {
        return Uri.TryCreate(url, UriKind.Absolute, out var uriResult) && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
    }
    
    /// <summary>
    /// Downloads the URLs in order, one at a time, and keeps going after a failure. The result is
    /// the AND of all results, so an empty list gives true.
    /// </summary>
    public async Task<bool> InstallFromUrl(List<string> urls, string deviceID, DownloadFileOptions options)
    {
        var installResult = true;
        foreach (var url in urls)
        {
            var isValidUrl = Uri.TryCreate(url, UriKind.Absolute, out var uriResult) &&
                             (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);

            if (!isValidUrl)
            {
                Log.Warning("string {Url} is not a valid url", url);
            }

            // Short-circuits, so an invalid URL counts as a failure without any download being
            // tried.
            var result = isValidUrl && await DownloadFile(uriResult!, deviceID, options).ConfigureAwait(false);
            installResult &= result;
        }

        return installResult;
    }
    
    public void DownloadRootCertificate(string rootCertificate, DownloadFileOptions options, Func<bool, Task> callBack)
    {
        // The check runs synchronously, so a bad URL throws to the caller before any background
        // work starts.
        if (!IsValidUrl(rootCertificate))
        {
            throw new ArgumentException($"string {rootCertificate} is not a valid url");
        }

        // The task is not returned or awaited, so the caller learns the outcome only through
        // callBack.
        Task.Run(async () =>
        {
            List<string> files = new()
            {
                rootCertificate
            };
            var stopWatch = Stopwatch.StartNew();
            Log.Debug("Starting File download for {DeviceId}", deviceId);
            var installResult = await InstallFromUrl(files, deviceId, options).ConfigureAwait(false);
            stopWatch.Stop();
            Log.Debug("File download completed for {DeviceId}. Result: {Success}, Took: {Round}ms", deviceId, installResult ? "Success" : "Failure", stopWatch.TotalMilliseconds().Round(3));
            if (installResult)
            {
                // The Task returned by the callback is not awaited here, so its completion and
                // errors are not seen by this background task.
                callBack.Invoke(true);
            }
            else
            {
                callBack.Invoke(false);
            }
        });
    }
    
    public void DownloadClientCertificate(string clientCertificate, string clientCertificateKey, DownloadFileOptions options, Func<bool, Task> callBack)
    {
        // Both values empty is reported as no certificate; the XOR check below catches the case
        // where exactly one of them is empty.
        if (string.IsNullOrEmpty(clientCertificate) && string.IsNullOrEmpty(clientCertificateKey))
        {
            throw new ArgumentException("No client certificate provided");
        }
        
        if (string.IsNullOrEmpty(clientCertificate) ^ string.IsNullOrEmpty(clientCertificateKey))
        {
            throw new ArgumentException("Components are missing for client certificates");
        }
        
        // Both the certificate and key URLs must pass IsValidUrl before the background download
        // starts.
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
            List<string> files = new()
            {
                clientCertificate,
                clientCertificateKey
            };
            var stopWatch = Stopwatch.StartNew();
            Log.Debug("Starting File download for {DeviceId}", deviceId);
            var installResult = await InstallFromUrl(files, deviceId, options).ConfigureAwait(false);
            stopWatch.Stop();
            Log.Debug("File download completed for {DeviceId}. Result: {Success}, Took: {Round}ms", deviceId, installResult ? "Success" : "Failure", stopWatch.TotalMilliseconds().Round(3));
            if (installResult)
            {
                // Unlike DownloadRootCertificate, this path awaits the callback inside the
                // background task.
                await callBack.Invoke(true);
            }
            else
            {
                await callBack.Invoke(false);
            }
        });
    }
    
    /// <summary>
    /// Retrieves the value of a property from a JsonElement with a default value.
    /// </summary>
    /// <typeparam name="T">The type of the property value.</typeparam>
    /// <param name="jsonElement">The JsonElement from which to retrieve the property value.</param>
    /// <param name="propertyName">The name of the property.</param>
    /// <param name="defaultValue">The default value to be used if the property value cannot be retrieved.</param>
    /// <returns>The value of the property from the JsonElement, or the default value if the property value cannot be retrieved.</returns>
    public T GetValue<T>(JsonElement jsonElement, string propertyName, T defaultValue = default)
    {
        // A value is returned only when T is one of the five handled types and the JSON kind
        // matches it; any other combination, such as T int with a string "5", falls through to
        // defaultValue.
        if (jsonElement.TryGetProperty(propertyName, out JsonElement value))
        {
            try
            {
                // Check the type of the value and return the corresponding data type
                if (typeof(T) == typeof(string) && value.ValueKind == JsonValueKind.String)
                {
                    return (T)(object)value.GetString();
                }
                // A non-boolean kind leaves this block and matches none of the later checks, so
                // defaultValue is returned.
                if (typeof(T) == typeof(bool))
                {
                    if (value.ValueKind == JsonValueKind.True || value.ValueKind == JsonValueKind.False)
                    {
                        return (T)(object)value.GetBoolean();
                    }
                }
                // GetInt32 throws for numbers that are not Int32 values, such as 3.5 or
                // 3000000000; the catch logs it and defaultValue is returned.
                if (typeof(T) == typeof(int) && value.ValueKind == JsonValueKind.Number)
                {
                    return (T)(object)value.GetInt32();
                }
                if (typeof(T) == typeof(double) && value.ValueKind == JsonValueKind.Number)
                {
                    return (T)(object)value.GetDouble();
                }
                // Returns the raw element whatever its kind, including null, arrays and objects.
                if (typeof(T) == typeof(JsonElement))
                {
                    return (T)(object)value;
                }
            }
            catch (Exception)
            {
                Log.Error("Error while converting the type of property");
            }
        }

        return defaultValue;
    }


    

}
