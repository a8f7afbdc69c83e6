/*
 * Acts as the management server's client for a File Store HTTP service, covering file info
 * lookups, uploads, inserts, deletions, removal updates, health checks, certificate deploy and
 * activate, forwarding of incoming requests, and SHA-256-checked downloads. Every operation first
 * gets one shared config set from GetOrInitializeConfigAsync. That set is built lazily: it
 * downloads the File Store root certificate, creates an HttpClient that validates the server
 * against it, and initializes the JWT producer. A reader-writer lock guards the published config
 * and a semaphore serializes builds; ResetRootHttpCertificate clears it so the next call rebuilds.
 * Run must be called before any method that uses MsFileUrlBase.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Http.Headers;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.WebUtilities;
using Serilog;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.HealthCheck;
using Dratavo.Connect.Common.Jwt;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Certificate;

namespace Dratavo.Connect.ManagementServer.Services.FileStore;

/// <summary>
/// Requests get a fresh bearer JWT each time, and responses passed back to callers are stripped
/// down to the allowed headers. A timer keeps retrying config initialization while the root
/// certificate is wanted but not yet available.
/// </summary>
public class FileStoreClient : IFileStoreClient
{
    /// <summary>
    /// Logger tagged with the declaring type, found by reflection on the running method.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    private static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;

    /// <summary>
    /// Serves two purposes: the longest wait for the config build semaphore, and the timeout of the
    /// plain HttpClient that downloads the root certificate.
    /// </summary>
    private static readonly TimeSpan configInitializationTimeout = TimeSpan.FromSeconds(45);

    /// <summary>
    /// Used by the private SendRequestAsync through a cancellation token, because the built
    /// HttpClient has an infinite timeout of its own.
    /// </summary>
    private static readonly TimeSpan defaultRequestTimeout = TimeSpan.FromSeconds(100);

    /// <summary>
    /// Passed to ReplaceIgnoreCase so that it cuts exactly the "/Connect/api/filestore" prefix out
    /// of forwarded paths.
    /// </summary>
    private static readonly int msFileStoreQueryPartLength = msFileStoreQueryPart.Length;

    /// <summary>
    /// CleanupHttpResponse removes every response header not in this set, so by default only
    /// total-count reaches callers.
    /// </summary>
    private static readonly HashSet<string> AllowedHttpResponseHeaders =
    [
        "total-count",
    ];

    /// <summary>
    /// Bundles the built client, the raw root certificate bytes, the base URI and the download URL.
    /// Every endpoint is derived from BaseUri; for example, a BaseUri of B gives FilesInfoRemoval
    /// B/files/info/removal.
    /// </summary>
    private class FsConfigSet(HttpClient httpClient, byte[] rootCertificateBytes, string baseUri,
        string unsecuredDownloadCertUrl)
    {
        public HttpClient HttpClient { get; } = httpClient;
        public byte[] RootCertificateBytes { get; } = rootCertificateBytes;
        public string BaseUri { get; } = baseUri;
        public string BaseUriFiles => $"{BaseUri}/files";
        public string BaseUriFilesInfo => $"{BaseUriFiles}/info";
        public string FilesInfoRemoval => $"{BaseUriFilesInfo}/removal";
        public string BaseUriUpload => $"{BaseUri}/upload";
        public string DeployCertificateUri => $"{BaseUri}/certificate/deploy";
        public string UnsecuredDownloadCertUrl { get; } = unsecuredDownloadCertUrl;
        public string HealthCheckUri => $"{BaseUri}/health-check";

        /// <summary>
        /// Optional arguments that are null become null values, and the Where filter drops them, so
        /// they never appear in the query. Booleans render as "True"/"False" and removalDate uses
        /// the round-trip "o" format. For example, userVisible true, a purpose P and nothing else
        /// gives B/upload?userVisible=True&amp;filePurpose=P.
        /// </summary>
        public string BuildUploadUri(bool userVisible, FileStoreFilePurpose filePurpose,
            DateTimeOffset? removalDate, bool? overwrite = null, bool? removalAllowedFromFS = null)
        {
            var uri = BaseUriUpload;
            var uploadParameters = new Dictionary<string, string>
            {
                { "userVisible", userVisible.ToString() },
                { "filePurpose", filePurpose.ToString() },
                { "removalDate", removalDate?.ToString("o") },
                { "overwrite", overwrite?.ToString() },
                { "removalAllowedFromFS", removalAllowedFromFS?.ToString() }
            }.Where(x => !string.IsNullOrEmpty(x.Value));
            uri = QueryHelpers.AddQueryString(uri, uploadParameters);

            return uri;
        }

        /// <summary>
        /// The token goes into the path as given, and the offset is appended only when present. For
        /// example, token t with offset 10 gives B/upload/insert/t?contentOffset=10, and with no
        /// offset gives B/upload/insert/t.
        /// </summary>
        public string BuildInsertUri(string token, long? contentOffset)
        {
            var uri = $"{BaseUriUpload}/insert/{token}";
            if (contentOffset != null) uri += $"?contentOffset={contentOffset}";
            return uri;
        }

        /// <summary>
        /// An empty parameter dictionary leaves the URI unchanged, so the query appears only when
        /// checkCertificate is true.
        /// </summary>
        public string BuildInfoByTokenUri(string token, bool checkCertificate)
        {
            var uri = $"{BaseUriFilesInfo}/{token}";
            var queryParams = new Dictionary<string, string>();
            if (checkCertificate) queryParams.Add("checkCertificate", bool.TrueString);
            uri = QueryHelpers.AddQueryString(uri, queryParams);

            return uri;
        }

        /// <summary>
        /// The http-root and server segments are added only when both of those thumbprints are
        /// non-empty. Otherwise only the system-root segment is built, and its value is empty when
        /// that thumbprint is null.
        /// </summary>
        public string BuildActivateCertificatesUri(string? systemRootCertificateThumbprint,
            string? httpRootCertificateThumbprint, string? httpServerCertificateThumbprint)
        {
            var uri = $"{BaseUri}/certificate/activate/system-root/{systemRootCertificateThumbprint}";
            if (!string.IsNullOrEmpty(httpRootCertificateThumbprint) &&
                !string.IsNullOrEmpty(httpServerCertificateThumbprint))
                uri += $"/http-root/{httpRootCertificateThumbprint}/server/{httpServerCertificateThumbprint}";

            return uri;
        }
    }

    /// <summary>
    /// Null until the first successful build and again after ResetRootHttpCertificate. It is read
    /// and written only while holding configReadLocker.
    /// </summary>
    private FsConfigSet? configSetUnsafe;

    /// <summary>
    /// Guards only quick reads and writes of configSetUnsafe. It is never held across an await,
    /// which matters because ReaderWriterLockSlim must be released on the thread that took it.
    /// </summary>
    private readonly ReaderWriterLockSlim configReadLocker =
        new (LockRecursionPolicy.NoRecursion);

    /// <summary>
    /// Allows one config build at a time, so concurrent first callers do not each download the
    /// certificate and build a client.
    /// </summary>
    private readonly SemaphoreSlim configBuildLocker = new (1, 1);

    /// <summary>
    /// Static, so the cache and its lock are shared by all instances. It is held across the remote
    /// call, so cache misses are served one after another.
    /// </summary>
    private static SemaphoreSlim fileInfoCacheLock = new (1, 1);

    private static Dictionary<string, FileStoreType> fileInfoCache = new ();
    /// <summary>
    /// Expiry times are stored as whole seconds on fileInfoCacheTimer, not as wall-clock times.
    /// </summary>
    private static Dictionary<string, long> fileInfoCacheExpiresSeconds = new ();
    private static Stopwatch fileInfoCacheTimer = Stopwatch.StartNew();
    /// <summary>
    /// Lifetime of a cached file info entry.
    /// </summary>
    private const int FILE_INFO_CACHE_TIME_SECONDS = 10;

    /// <summary>
    /// Created stopped. Once started, it fires every
    /// MSParameterInfo.FileStoreRootCertificatePeriodicRetryTimeSeconds seconds until
    /// StopPeriodicTimer stops it.
    /// </summary>
    private System.Timers.Timer PeriodicTimerToInitializeConfig { get; }
    public const string FileStoreControllerBasePath = "api/filestore";
    /// <summary>
    /// Route prefix under which this server exposes File Store calls. It is stripped when
    /// forwarding and is the tail of MsFileUrlBase.
    /// </summary>
    private const string msFileStoreQueryPart = $"/Connect/{FileStoreControllerBasePath}";
    public const string RootCertificateDownloadPath = "cm/api/root-download";
    public const string RootCertificateGuaranteeIntegrityQuery = "?guaranteeIntegrity=true";
    /// <summary>
    /// Number of failed periodic ticks after which the timer stops itself.
    /// </summary>
    private const int MaxPeriodicRetryAttemptsToGetFileStoreConfigInfo = 60;

    /// <summary>
    /// Updated only with Interlocked, because timer ticks run on thread-pool threads and can
    /// overlap.
    /// </summary>
    private int periodicRetryAttemptsToGetFileStoreConfigInfo = 0;

    /// <summary>
    /// Stays null until Run sets it. It is used for the download-URL override header and for
    /// rewriting URLs into this server's address space.
    /// </summary>
    private string MsFileUrlBase;

    public FileStoreClient(IFsJwtService jwtService, IMsCertificateAccessorService msCertificateAccessorService,
        IMsUrlService msUrlService, IConsistencyManager consistencyManager)
    {
        JwtService = jwtService;
        MsCertificateAccessorService = msCertificateAccessorService;
        MsUrlService = msUrlService;
        ConsistencyManager = consistencyManager;

        // The interval is given in seconds and converted to the milliseconds the timer expects.
        PeriodicTimerToInitializeConfig =
            new System.Timers.Timer(
                MSParameterInfo.FileStoreRootCertificatePeriodicRetryTimeSeconds * 1000);
        // The async lambda is fire-and-forget. The periodic logic catches its own exceptions so
        // that none escape the timer thread.
        PeriodicTimerToInitializeConfig.Elapsed += async (_, _) => await PeriodicTimerLogicToInitializeConfigAsync().ConfigureAwait(false);
    }

    private IFsJwtService JwtService { get; }

    private IMsCertificateAccessorService MsCertificateAccessorService { get; }

    private IMsUrlService MsUrlService { get; }

    private IConsistencyManager ConsistencyManager { get; }

    public void Run()
    {
        MsFileUrlBase = $"https://{MsUrlService.GetFqdn()}{msFileStoreQueryPart}";
    }


    /// <summary>
    /// Uses the non-throwing config path. On success it stops the timer before notifying the
    /// consistency manager, so no further ticks are scheduled during the notification. On failure
    /// it counts the attempt and gives up at the cap.
    /// </summary>
    private async Task PeriodicTimerLogicToInitializeConfigAsync()
    {
        try
        {
            if (await GetOrInitializeConfigAsync(false).ConfigureAwait(false) is not null)
            {
                Log.Information("Successfully obtained File Store config info and root certificate when running periodic logic");
                StopPeriodicTimer();
                await ConsistencyManager.OnFileStoreRootCertificateObtainedAfterPeriodicLogicAsync().ConfigureAwait(false);
            }
            else
            {
                Log.Debug("Failed to get/initialize File Store config info when running periodic logic");

                // Increment returns the new count, so the 60th failed tick stops the timer and
                // resets the count to zero.
                if (Interlocked.Increment(ref periodicRetryAttemptsToGetFileStoreConfigInfo) >=
                    MaxPeriodicRetryAttemptsToGetFileStoreConfigInfo)
                {
                    Log.Warning("Unable to get/initialize File Store config info after {I} periodic attempts, will not run the periodic logic again until the File Store root certificate is requested again",
                        MaxPeriodicRetryAttemptsToGetFileStoreConfigInfo);
                    StopPeriodicTimer();
                }
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Exception when running periodic logic to get/initialize File Store config info");
        }
    }

    public async Task<FileStoreType?> GetFileInfoByTokenAsync(string token, bool checkCertificate = false)
    {
        // A blank token returns null without touching the cache or the service.
        if (string.IsNullOrWhiteSpace(token))
            return null;

        string cacheToken = token;
        // The lock is held through the cache check, the remote call and the cache write. Two
        // callers for the same token therefore cannot both miss and both fetch.
        await fileInfoCacheLock.WaitAsync();
        try
        {
            if (TryGetFromCache(cacheToken, checkCertificate, out var cacheResult))
                return cacheResult;

            var result = await GetFileInfoFromFileStoreAsync(token, checkCertificate);

            // Only successful lookups are cached, so a failure is retried on the next call.
            if (result is not null)
            {
                fileInfoCache[cacheToken] = result;
                // Example: with 123.7 s elapsed the stored expiry is 133, so the entry serves hits
                // while elapsed is below 133, roughly 9.3 s later.
                fileInfoCacheExpiresSeconds[cacheToken] = (long)fileInfoCacheTimer.Elapsed.TotalSeconds + FILE_INFO_CACHE_TIME_SECONDS;
            }

            return result;
        }
        finally
        {
            fileInfoCacheLock.Release();
        }
    }

    /// <summary>
    /// An entry counts as a miss when it is absent or expired; expired entries are not removed,
    /// only overwritten by the next successful fetch. It is also a miss when the caller asks for a
    /// certificate check but the cached result says Unknown, which forces a fresh request that
    /// includes checkCertificate.
    /// </summary>
    private bool TryGetFromCache(string cacheToken, bool checkCertificate, out FileStoreType? result)
    {
        if (!(fileInfoCache.ContainsKey(cacheToken) &&
              fileInfoCacheTimer.Elapsed.TotalSeconds < fileInfoCacheExpiresSeconds[cacheToken]))
        {
            result = null;
            return false;
        }

        var cacheResult = fileInfoCache[cacheToken];
        if (checkCertificate && cacheResult.IsX509CertificateData == CertificateFileCheckResult.Unknown)
        {
            result = null;
            return false;
        }

        result = cacheResult;
        return true;
    }

    /// <summary>
    /// Uses the throwing config path inside try, so a config failure, a non-success status, an
    /// empty body or any exception all end as a logged null.
    /// </summary>
    private async Task<FileStoreType?> GetFileInfoFromFileStoreAsync(string token, bool checkCertificate)
    {
        try
        {
            var config = await GetOrInitializeConfigAsync().ConfigureAwait(false);

            Log.Information("Sending request to FileStore to get file {Token} info.", token);

            Stopwatch swResponse = Stopwatch.StartNew();

            var uri = config.BuildInfoByTokenUri(token, checkCertificate);

            // The private SendRequestAsync does not check the status itself, so the check that
            // follows is the only one.
            var response = await SendRequestAsync(config, HttpMethod.Get, uri).ConfigureAwait(false);
            Log.Debug("Status code: {ResponseStatusCode}, Reason: {ResponseReasonPhrase} received in {SwResponseElapsedMilliseconds}ms",
                response.StatusCode, response.ReasonPhrase, swResponse.ElapsedMilliseconds);

            if (!response.IsSuccessStatusCode)
            {
                Log.Error("Failed to get file {Token} info from FileStore.", token);
                return null;
            }

            var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!String.IsNullOrWhiteSpace(responseString))
            {
                // A JSON body of "null" deserializes to null, which is passed to FileStoreType as
                // is.
                var fileInfo = JsonSerializer.Deserialize<FileStoreView>(responseString, JsonSerializerOptions);
                Log.Debug("Received file info for {Name}.", fileInfo?.Name);

                return new FileStoreType(fileInfo);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to get file {Token} info from FileStore.", token);
        }

        return null;
    }

    /// <summary>
    /// Returns the root certificate bytes captured when the config was built, or null when no
    /// config can be obtained yet.
    /// </summary>
    public async Task<byte[]?> GetFileStoreCertificateAsync()
    {
        try
        {
            var configSet = await GetOrInitializeConfigAsync(false).ConfigureAwait(false);
            if (configSet is null)
            {
                Log.Debug("Failed to get the File Store root certificate, will start periodic timer to send the certificate to the PAs once the MS has it");
                // Restarting also resets the attempt count, so every request that finds no
                // certificate grants another full 60 ticks.
                StartPeriodicTimer();
            }

            return configSet?.RootCertificateBytes;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Exception when getting File Store root certificate info from File Store");
            return null;
        }
    }
    
    private void StartPeriodicTimer()
    {
        Log.Debug("Starting the File Store client periodic logic to get/initialize File Store config if it's not started already, resetting attempt count to zero");
        // Resetting before Start means a timer that is already running also gets its count
        // cleared.
        Interlocked.Exchange(ref periodicRetryAttemptsToGetFileStoreConfigInfo, 0);
        PeriodicTimerToInitializeConfig.Start();
    }

    private void StopPeriodicTimer()
    {
        Log.Debug("Stopping the File Store client periodic logic to get/initialize File Store config");
        PeriodicTimerToInitializeConfig.Stop();
        // Stopping clears the count too, so a later StartPeriodicTimer begins from zero either
        // way.
        Interlocked.Exchange(ref periodicRetryAttemptsToGetFileStoreConfigInfo, 0);
    }

    /// <summary>
    /// No try/catch here, so config and transport failures propagate to the caller. A 404 becomes
    /// EntityNotFoundException and any other non-success becomes FailedServiceCallException.
    /// </summary>
    public async Task DeleteFileAsync(CancellationToken cancellationToken, string token)
    {
        Log.Debug("Sending request to FileStore to delete file {Token}.", token);

        var config = await GetOrInitializeConfigAsync().ConfigureAwait(false);
        var uri = $"{config.BaseUriFiles}/{token}";

        var response =
            await SendRequestAsync(config, HttpMethod.Delete, uri, cancellationToken: cancellationToken).ConfigureAwait(false);

        Log.Debug("Status code: {ResponseStatusCode}, Reason: {ResponseReasonPhrase}", response.StatusCode,
            response.ReasonPhrase);

        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            Log.Error("FileStore item not found. token: {Token}", token);
            throw new EntityNotFoundException(WebEntities.ErrorCode.FailedToDeleteFromFileStore,
                $"Failed to delete info from FileStore. Item not found.");
        }

        if (!response.IsSuccessStatusCode)
        {
            Log.Error("Failed to delete file {Token} info from FileStore, purpose: {S}", token, token);
            throw new FailedServiceCallException(WebEntities.ErrorCode.FailedToDeleteFromFileStore);
        }
    }

    public async Task<bool> DeleteMultipleFilesAsync(
        CancellationToken cancellationToken,
        IEnumerable<string> fileTokens)
    {
        // Materialized once, so the validation and the JSON body see the same sequence.
        var fileTokensArray = fileTokens.ToArray();

        // A single blank token rejects the whole batch before any request is sent.
        if (fileTokensArray.Any(string.IsNullOrWhiteSpace))
        {
            Log.Error("Failed to delete files from FileStore. One of file names was null or empty");
            return false;
        }

        try
        {
            Log.Debug("Sending request to FileStore to delete files");

            var config = await GetOrInitializeConfigAsync().ConfigureAwait(false);
            var uri = $"{config.BaseUriFiles}/delete-multiple";

            // The body is a JSON array of the tokens, serialized with the shared options.
            var content = JsonContent.Create(fileTokensArray, null, JsonSerializerOptions);

            var response =
                await SendRequestAsync(config, HttpMethod.Post, uri, content,
                    cancellationToken: cancellationToken).ConfigureAwait(false);

            Log.Debug("Status code: {ResponseStatusCode}, Reason: {ResponseReasonPhrase}",
                response.StatusCode, response.ReasonPhrase);

            if (response.IsSuccessStatusCode)
                return true;

            Log.Error("Failed to delete files from FileStore.");
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to delete files from FileStore due to exception.");
        }

        // Every failure path, including exceptions, ends as false rather than an exception.
        return false;
    }

    /// <summary>
    /// Marks the files for removal one hour from now instead of deleting them at once.
    /// </summary>
    public async Task<bool> SetToRemoveIn1HourAsync(
        CancellationToken cancellationToken,
        string[] fileTokens,
        bool throwException = true)
    {
        try
        {
            var removalRequest = new FileListRemovalUpdateRequest
            {
                RemovalDate = DateTimeOffset.Now.AddHours(1),
                FileTokens = fileTokens
            };
            // A non-success status throws from EnsureSuccessStatusCode in
            // UpdateMultipleFilesRemovalAsync, and it lands in the catch below.
            await UpdateMultipleFilesRemovalAsync(cancellationToken, removalRequest);
        }
        catch
        {
            Log.Error("Failed to delete certificate {ToCommaSeparated} at FileStore", fileTokens.ToCommaSeparated());
            if (throwException)
                throw new FailedServiceCallException(WebEntities.ErrorCode.FailToDeleteCertificateFile,
                    "Failed to delete certificate at FileStore");
            return false;
        }

        Log.Information("Success to delete the file {ToCommaSeparated} at FileStore", fileTokens.ToCommaSeparated());
        return true;
    }

    /// <summary>
    /// Config failures throw here, before UploadFileContentAsync's try. Failures during the upload
    /// itself come back as null instead.
    /// </summary>
    public async Task<FileStoreType?> UploadStringContentAsync(CancellationToken cancellationToken,
        string stringContent, string fileName, FileStoreFilePurpose filePurpose, string? description = null,
        bool userVisible = true, DateTimeOffset? removalDate = null, bool? removalAllowedFromFS = null)
    {
        var config = await GetOrInitializeConfigAsync().ConfigureAwait(false);
        var content = new StringContent(stringContent);
        // Passes null for overwrite, so string uploads never send that parameter.
        var uri = config.BuildUploadUri(userVisible, filePurpose, removalDate, null, removalAllowedFromFS);

        return await UploadFileContentAsync(config, cancellationToken, content, fileName, uri, description)
            .ConfigureAwait(false);
    }

    public async Task<FileStoreType?> UploadByteContentAsync(CancellationToken cancellationToken, byte[] bytes,
        string fileName, FileStoreFilePurpose filePurpose, string? description = null, bool userVisible = true,
        DateTimeOffset? removalDate = null, bool? overwrite = null, bool? removalAllowedFromFS = null)
    {
        var config = await GetOrInitializeConfigAsync().ConfigureAwait(false);
        var content = new ByteArrayContent(bytes);
        var uri = config.BuildUploadUri(userVisible, filePurpose, removalDate, overwrite, removalAllowedFromFS);

        return await UploadFileContentAsync(config, cancellationToken, content, fileName, uri, description)
            .ConfigureAwait(false);
    }

    public async Task<FileStoreType?> UploadStreamContentAsync(CancellationToken cancellationToken,
        Stream stream, string fileName, FileStoreFilePurpose filePurpose, string? description = null,
        bool userVisible = true, DateTimeOffset? removalDate = null, bool? overwrite = null)
    {
        var config = await GetOrInitializeConfigAsync().ConfigureAwait(false);
        var content = new StreamContent(stream);
        // Takes no removalAllowedFromFS argument, so stream uploads never send it.
        var uri = config.BuildUploadUri(userVisible, filePurpose, removalDate, overwrite);

        return await UploadFileContentAsync(config, cancellationToken, content, fileName, uri, description)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Goes through the same multipart upload path as the uploads, but to the insert endpoint and
    /// without a description.
    /// </summary>
    public async Task<FileStoreType?> InsertStringContentAsync(CancellationToken cancellationToken,
        string stringContent, string fileName, string token, long? contentOffset)
    {
        var config = await GetOrInitializeConfigAsync().ConfigureAwait(false);
        var content = new StringContent(stringContent);
        var uri = config.BuildInsertUri(token, contentOffset);

        return await UploadFileContentAsync(config, cancellationToken, content, fileName, uri, null)
            .ConfigureAwait(false);
    }

    public async Task<FileStoreType?> InsertByteContentAsync(CancellationToken cancellationToken, byte[] bytes,
        string fileName, string token, long? contentOffset = null)
    {
        var config = await GetOrInitializeConfigAsync().ConfigureAwait(false);
        var content = new ByteArrayContent(bytes);
        var uri = config.BuildInsertUri(token, contentOffset);

        return await UploadFileContentAsync(config, cancellationToken, content, fileName, uri, null)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// The response status is not checked, so only transport errors and timeouts surface as
    /// exceptions.
    /// </summary>
    public async Task UpdateFileInfoAsync(CancellationToken cancellationToken,
        FileMetadataUpdateRequest updateRequest)
    {
        var config = await GetOrInitializeConfigAsync().ConfigureAwait(false);
        var uri = config.BaseUriFilesInfo;

        var content = JsonContent.Create(updateRequest);

        await SendRequestAsync(config, HttpMethod.Put, uri, content, cancellationToken: cancellationToken);
    }

    public async Task UpdateMultipleFilesRemovalAsync(CancellationToken cancellationToken, FileListRemovalUpdateRequest updateRequest)
    {
        var config = await GetOrInitializeConfigAsync().ConfigureAwait(false);
        var uri = config.FilesInfoRemoval;

        var content = JsonContent.Create(updateRequest);

        var response = await SendRequestAsync(config, HttpMethod.Put, uri, content, cancellationToken: cancellationToken);
        // Throws HttpRequestException on a non-success status, which callers such as
        // SetToRemoveIn1HourAsync rely on.
        response.EnsureSuccessStatusCode();
    }

    public async Task<(HealthCheckState[] healthCheckStates, string? errorMessage)> GetHealthCheckStateAsync()
    {
        var config = await GetOrInitializeConfigAsync().ConfigureAwait(false);
        var response = await SendRequestAsync(config, HttpMethod.Get, config.HealthCheckUri,
            cancellationToken: CancellationToken.None).ConfigureAwait(false);
        // A non-success status gives an empty array plus the reason phrase instead of throwing.
        if (!response.IsSuccessStatusCode)
            return (Array.Empty<HealthCheckState>(), response.ReasonPhrase);

        // Can return null if the body is the JSON literal null.
        var status = await response.Content.ReadFromJsonAsync<HealthCheckState[]>(JsonSerializerOptions)
            .ConfigureAwait(false);
        return (status, null);
    }

    public async Task<bool> DeployCertificatesAsync(CertificateBase64Dto[] certificates, CancellationToken cancellationToken)
    {
        var config = await GetOrInitializeConfigAsync().ConfigureAwait(false);
        var content = JsonContent.Create(certificates, null, JsonSerializerOptions);

        var response = await SendRequestAsync(config, HttpMethod.Post, config.DeployCertificateUri, content, cancellationToken: cancellationToken).ConfigureAwait(false);

        // Both certificate calls report only whether the service answered with a success status.
        return response.IsSuccessStatusCode;
    }

    public async Task<bool> ActivateCertificatesAsync(string? systemRootCertificateThumbprint,
        string? httpRootCertificateThumbprint, string? httpServerCertificateThumbprint, CancellationToken cancellationToken)
    {
        var config = await GetOrInitializeConfigAsync().ConfigureAwait(false);
        var uri = config.BuildActivateCertificatesUri(
            systemRootCertificateThumbprint, httpRootCertificateThumbprint, httpServerCertificateThumbprint);

        var response = await SendRequestAsync(config, HttpMethod.Post, uri, cancellationToken: cancellationToken).ConfigureAwait(false);

        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// Sends to the given URL with the shared client but without the private helper. No timeout
    /// token is applied here and the client's own timeout is infinite. Headers are read first so
    /// the body can stream. A 404 is passed back; any other non-success throws
    /// FailedOperationException.
    /// </summary>
    public async Task<HttpResponseMessage> SendRequestAsync(HttpMethod method, string url)
    {
        var configSet = await GetOrInitializeConfigAsync().ConfigureAwait(false);
        var request = new HttpRequestMessage(method, url);
        request.Headers.Authorization = CreateAuthTokenHeader();

        HttpResponseMessage response;
        try
        {
            response = await configSet.HttpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead)
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to send request to File Store Service");
            throw new FailedOperationException(WebEntities.ErrorCode.FsFailedToForwardRequest,
                ex.Message);
        }

        if (!response.IsSuccessStatusCode && response.StatusCode != HttpStatusCode.NotFound)
        {
            Log.Error("Unsuccessful response from File Store service, status code: {ResponseStatusCode}",
                response.StatusCode);

            throw new FailedOperationException(WebEntities.ErrorCode.FsFailedToForwardRequest,
                $"response code is: {response.StatusCode}");
        }

        // Response headers are reduced to the allowed set before the response leaves this class.
        return CleanupHttpResponse(response);
    }

    /// <summary>
    /// Proxies an incoming ASP.NET request to the File Store. The incoming request's headers are
    /// modified in place: its Authorization is removed and replaced by a service JWT on the
    /// outgoing message. The fs-override-baseDownloadUrl header is set to empty for relative URLs,
    /// left out for direct File Store URLs, and set to MsFileUrlBase otherwise.
    /// </summary>
    public async Task<HttpResponseMessage> ForwardRequestAsync(HttpRequest incomingRequest,
        bool provideDirectFileStoreUrl = false, bool relativeDownloadUrl = false)
    {
        var configSet = await GetOrInitializeConfigAsync().ConfigureAwait(false);

        // Example: /Connect/api/filestore/files/x?a=1 becomes /files/x?a=1, which is then appended
        // to BaseUri. The match ignores case and only the first occurrence is removed.
        var encodedPathAndQuery = ReplaceIgnoreCase(incomingRequest.GetEncodedPathAndQuery(),
            msFileStoreQueryPart, msFileStoreQueryPartLength, "");

        var uri = configSet.BaseUri + encodedPathAndQuery;

        incomingRequest.Headers.Remove("Authorization");
        // Any client-supplied override is dropped first, so only the value chosen below reaches
        // the File Store.
        incomingRequest.Headers.Remove("fs-override-baseDownloadUrl");
        if (relativeDownloadUrl)
        {
            incomingRequest.Headers.Add("fs-override-baseDownloadUrl", string.Empty);
        }
        else if (!provideDirectFileStoreUrl)
        {
            incomingRequest.Headers.Add("fs-override-baseDownloadUrl", MsFileUrlBase);
        }

        // CreateProxyHttpRequest copies the headers after the changes above, so the removals and
        // additions take effect.
        var proxyHttpRequestMessage = CreateProxyHttpRequest(incomingRequest, new Uri(uri));
        proxyHttpRequestMessage.Headers.Authorization = CreateAuthTokenHeader();

        HttpResponseMessage proxyResponse;
        try
        {
            proxyResponse = await configSet.HttpClient.SendAsync(proxyHttpRequestMessage,
                HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to send request to File Store Service");
            throw new FailedOperationException(WebEntities.ErrorCode.FsFailedToForwardRequest,
                ex.Message);
        }

        if (!proxyResponse.IsSuccessStatusCode && proxyResponse.StatusCode != HttpStatusCode.NotFound)
        {
            Log.Error("Unsuccessful response from File Store service, status code: {ResponseStatusCode}",
                proxyResponse.StatusCode);

            throw new FailedOperationException(WebEntities.ErrorCode.FsFailedToForwardRequest,
                $"response code is: {proxyResponse.StatusCode}");
        }

        return CleanupHttpResponse(proxyResponse);
    }
    
    /// <summary>
    /// Clears the config under the write lock. The next operation then rebuilds everything: it
    /// downloads the root certificate again, creates a new client and reinitializes the JWT
    /// producer.
    /// </summary>
    public void ResetRootHttpCertificate()
    {
        Log.Information("Resetting chached FS Root Http Certificate");
        configReadLocker.EnterWriteLock();
        try
        {
            configSetUnsafe = null;
        }
        finally
        {
            configReadLocker.ExitWriteLock();
        }
    }

    /// <summary>
    /// Keeps the File Store URL from the first occurrence of endpoint onward and moves it under
    /// MsFileUrlBase. For example, endpoint files/download in .../cm/api/files/download/x gives
    /// MsFileUrlBase/files/download/x.
    /// </summary>
    public string? FileStoreUrlIntoMsUrl(string? fsUrl, string endpoint)
    {
        if (string.IsNullOrEmpty(fsUrl) || !fsUrl.Contains(endpoint))
        {
            Log.Error("FS url cannot be transformed into MS url as it's incorrect.");
            return null;
        }

        int index = fsUrl.IndexOf(endpoint);
        var url = fsUrl.Substring(index).TrimStart('/');

        return MsFileUrlBase + "/" + url;
    }

    public string? PrependBaseToRelativeUrl(string? relativeUrl)
    {
        // Null or whitespace input is returned unchanged.
        if (string.IsNullOrWhiteSpace(relativeUrl))
        {
            return relativeUrl;
        }

        try
        {
            var uri = new Uri(relativeUrl, UriKind.RelativeOrAbsolute);
            // An absolute URL is returned as it is, and only relative ones are rebased.
            if (uri.IsAbsoluteUri)
            {
                return relativeUrl;
            }

            // Leading slashes are trimmed so that exactly one separator follows the base. For
            // example, files/x becomes MsFileUrlBase/files/x.
            var url = relativeUrl.TrimStart('/');
            return MsFileUrlBase + "/" + url;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to prepend base-to-relative url");
            return relativeUrl;
        }
    }

    public async Task<string> DownloadFileBase64Async(
        string fileUrl,
        string expectedSha256Hex,
        CancellationToken cancellationToken,
        TimeSpan? timeout = null)
    {
        await using var verifiedStream =
            await GetVerifiedFileStreamAsync(fileUrl, expectedSha256Hex, cancellationToken, timeout);

        // Encodes from the stream's underlying buffer up to Length. The buffer's capacity can be
        // larger than the data, and this avoids copying it first.
        return Convert.ToBase64String(
            verifiedStream.GetBuffer(),
            0,
            (int)verifiedStream.Length);
    }

    public async Task<byte[]> DownloadFileBytesAsync(
        string fileUrl,
        string expectedSha256Hex,
        CancellationToken cancellationToken,
        TimeSpan? timeout = null)
    {
        await using var verifiedStream =
            await GetVerifiedFileStreamAsync(fileUrl, expectedSha256Hex, cancellationToken, timeout);

        // ToArray returns a copy holding exactly Length bytes.
        return verifiedStream.ToArray();
    }

    /// <summary>
    /// The URL is sent as the request URI as given. A null timeout falls back to the 100 s default.
    /// Because the default completion option buffers the whole body, that timeout covers the full
    /// download and not just the headers.
    /// </summary>
    private async Task<(Stream stream, long? contentLengthFromHeaders)> DownloadFileStreamAsync(
        string fileUrl,
        CancellationToken cancellationToken,
        TimeSpan? timeout = null)
    {
        var config = await GetOrInitializeConfigAsync().ConfigureAwait(false);

        HttpResponseMessage response;
        try
        {
            response = await SendRequestAsync(
                    config,
                    HttpMethod.Get,
                    fileUrl,
                    cancellationToken: cancellationToken,
                    timeout: timeout)
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to download file from FileStore: {Url}", fileUrl);
            // Transport failures and timeouts are wrapped as FailedOperationException. The
            // non-success status below gets the same exception type.
            throw new FailedOperationException(WebEntities.ErrorCode.FsFailedToForwardRequest, ex.Message);
        }

        if (!response.IsSuccessStatusCode)
        {
            Log.Error(
                "Unsuccessful response when downloading file from FileStore. Url: {Url}, StatusCode: {StatusCode}",
                fileUrl, response.StatusCode);

            throw new FailedOperationException(
                WebEntities.ErrorCode.FsFailedToForwardRequest,
                $"Failed to download file. Status code: {response.StatusCode}");
        }

        // Null when the server sends no Content-Length, in which case no capacity hint is given
        // below.
        var contentLength = response.Content.Headers.ContentLength;
        var stream = await response.Content.ReadAsStreamAsync(cancellationToken);

        return (stream, contentLength);
    }

    /// <summary>
    /// Downloads a file and verifies its SHA-256 before returning the bytes.
    /// </summary>
    private async Task<MemoryStream> GetVerifiedFileStreamAsync(
        string fileUrl,
        string expectedSha256Hex,
        CancellationToken cancellationToken,
        TimeSpan? timeout = null)
    {
        var (stream, contentLength) =
            await DownloadFileStreamAsync(fileUrl, cancellationToken, timeout);

        // Disposes the response stream once buffering and verification are done, whatever their
        // outcome.
        await using var sourceStream = stream;

        // Used only as a capacity hint when the length fits an int. For example, 1,048,576 gives
        // that capacity, while 3,000,000,000 gives null.
        var capacity =
            contentLength.HasValue && contentLength.Value <= int.MaxValue
                ? (int)contentLength.Value
                : (int?)null;

        // Receives the expected hex digest and the capacity hint, and its MemoryStream is returned
        // to the download methods as the verified content.
        return await HashHelper.BufferAndVerifyAsync(
            sourceStream,
            expectedSha256Hex,
            cancellationToken,
            capacity);
    }

    private async Task<FileStoreType?> UploadFileContentAsync(FsConfigSet config,
        CancellationToken cancellationToken, HttpContent content, string fileName, string uri,
        string? description)
    {
        // The part carries its own form-data disposition with field name "file" and the caller's
        // file name.
        content.Headers.ContentDisposition =
            new ContentDispositionHeaderValue("form-data") { Name = "file", FileName = fileName };

        Dictionary<string, string>? customHeaders = null;
        // A description travels as the X-File-Description request header, not as a form field, and
        // only when it is non-empty.
        if (!string.IsNullOrEmpty(description))
        {
            customHeaders = new Dictionary<string, string>
            {
                { "X-File-Description", description }
            };
        }

        try
        {
            // Disposing the multipart wrapper at the end of the try also disposes the content
            // added to it.
            using var multipartContent = new MultipartFormDataContent("----Boundary");
            multipartContent.Add(content);

            Log.Debug("Upload a file '{FileName}' to FileStore", fileName);

            // Uploads replace the 100 s default with 15 minutes, passed to SendRequestAsync as the
            // timeout.
            var longerTimeout = TimeSpan.FromMinutes(15);
            var response = await SendRequestAsync(config, HttpMethod.Post, uri, multipartContent, customHeaders,
                cancellationToken, longerTimeout).ConfigureAwait(false);

            Log.Debug("Status code: {ResponseStatusCode}, Reason: {ResponseReasonPhrase}",
                response.StatusCode, response.ReasonPhrase);

            if (response.IsSuccessStatusCode)
            {
                var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!String.IsNullOrWhiteSpace(responseString))
                {
                    var fileInfo = new FileStoreType(
                        JsonSerializer.Deserialize<FileStoreView>(responseString, JsonSerializerOptions));
                    Log.Debug("Received file info for {Name}.", fileInfo?.Name);

                    return fileInfo;
                }
            }
            else
            {
                Log.Error("Failed to upload file '{FileName}' to FileStore.", fileName);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to upload file {FileName} to FileStore due to exception {EMessage}", fileName,
                ex.Message);
        }

        // Reached on a non-success status, an empty body or any exception, so callers see null for
        // every upload failure.
        return null;
    }

    /// <summary>
    /// A new token is generated for each request, and JwtService must already be initialized by the
    /// config build.
    /// </summary>
    private AuthenticationHeaderValue CreateAuthTokenHeader()
    {
        // Make token.
        var authToken = JwtService.GenerateJwtToken();

        // Create and set the Authorization header.
        return new AuthenticationHeaderValue("Bearer", authToken);
    }

    /// <summary>
    /// Replaces only the first case-insensitive match. The caller supplies the pattern length. For
    /// example, "/CONNECT/api/filestore/files" with replacement "" gives "/files".
    /// </summary>
    private string ReplaceIgnoreCase(string? text, string pattern, int patternLength, string replacement)
    {
        var index = text.IndexOf(pattern, StringComparison.OrdinalIgnoreCase);
        if (index >= 0)
            return text.Substring(0, index) + replacement + text.Substring(index + patternLength);

        return text;
    }

    /// <summary>
    /// Does not inspect the status code; each caller decides how to treat it. Custom headers go
    /// through the validating Headers.Add.
    /// </summary>
    private async Task<HttpResponseMessage> SendRequestAsync(FsConfigSet config, HttpMethod method, string requestUri,
        HttpContent? content = null, Dictionary<string, string>? customHeaders = null,
        CancellationToken? cancellationToken = default, TimeSpan? timeout = null)
    {
        var httpClient = config.HttpClient;
        var request = new HttpRequestMessage(method, requestUri);
        request.Headers.Authorization = CreateAuthTokenHeader();
        if (customHeaders != null)
        {
            foreach (var (key, value) in customHeaders)
            {
                request.Headers.Add(key, value);
            }
        }

        if (content != null)
            request.Content = content;

        // The linked source cancels on either the caller's token or the timeout. When the timeout
        // fires, SendAsync throws a cancellation exception rather than returning a response.
        var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken ?? CancellationToken.None);
        cts.CancelAfter(timeout ?? defaultRequestTimeout);

        return await httpClient.SendAsync(request, cts.Token).ConfigureAwait(false);
    }

    /// <summary>
    /// Steps run in order, and any failure throws FailedOperationException with FsNotInitialized.
    /// First it fetches the token certificate and initializes the JWT producer, then it resolves
    /// the URLs. Next it downloads and parses the root certificate, and last it builds the client
    /// that validates against that certificate. Because the config is published only after all of
    /// this, every request built from it can create tokens.
    /// </summary>
    private async Task<FsConfigSet> BuildHttpClientWithConfigAsync()
    {
        var httpsRootCertificate = await MsCertificateAccessorService.FetchFsApiTokenCertificate().ConfigureAwait(false);
        if (httpsRootCertificate is null)
            throw new FailedOperationException(WebEntities.ErrorCode.FsNotInitialized,
                "Certificate for a File Store service token encryption is not defined");

        JwtService.InitializeTokenProducer(httpsRootCertificate);

        // The download URL is kept in the config set as UnsecuredDownloadCertUrl.
        string rootCertificateDownloadUrl = MsUrlService.GetFileStoreRootCertDownloadUnsecuredUrl(true);

        if (string.IsNullOrEmpty(rootCertificateDownloadUrl))
            throw new FailedOperationException(WebEntities.ErrorCode.FsNotInitialized,
                "File Store Service root certificate download URL is not defined");

        string baseUri = MsUrlService.GetFileStoreBaseUrl("cm/api");

        string fsFqdn = MsUrlService.GetFileStoreFqdn();

        // The FQDN is needed as well as the base URL because it is handed to the server
        // certificate validation callback.
        if (string.IsNullOrEmpty(baseUri) || string.IsNullOrEmpty(fsFqdn))
            throw new FailedOperationException(WebEntities.ErrorCode.FsNotInitialized,
                "File Store Service base URL is not defined");

        byte[] rootCertificateRawData;
        X509Certificate2 rootCertificate;
        try
        {
            // A plain client with default validation and a 45 s timeout, used only for this one
            // download.
            var httpClient = new HttpClient { Timeout = configInitializationTimeout, };
            rootCertificateRawData = await httpClient.GetByteArrayAsync(rootCertificateDownloadUrl)
                .ConfigureAwait(false);
        }
        catch (Exception e)
        {
            throw new FailedOperationException(WebEntities.ErrorCode.FsNotInitialized,
                "Failed to request File Store service public root certificate; connection failed", e);
        }

        try
        {
            // Parsing here rejects bytes that are not a certificate before they are pinned as the
            // CA.
            rootCertificate = new X509Certificate2(rootCertificateRawData);
        }
        catch (Exception e)
        {
            throw new FailedOperationException(WebEntities.ErrorCode.FsNotInitialized,
                "Incorrect public root certificate of File Store service", e);
        }

        var httpClient2 = BuildHttpClient(rootCertificate, fsFqdn);
        Log.Debug("FS Client Config initialized with root http certificate {Thumbprint} {X500DistinguishedName} {NotAfter}",
            rootCertificate.Thumbprint, rootCertificate.SubjectName, rootCertificate.NotAfter);

        // The raw bytes are kept so GetFileStoreCertificateAsync can hand them out unchanged.
        return new FsConfigSet(httpClient2, rootCertificateRawData, baseUri, rootCertificateDownloadUrl);
    }

    private HttpClient BuildHttpClient(X509Certificate2 rootHttpCertificate, string fqdn)
    {
        // The downloaded root is registered as the CA, and the validation callback is produced for
        // the File Store FQDN.
        var certificateHandler = new CertificateHandler("FS client");
        certificateHandler.AddCACertificate(rootHttpCertificate);

        var handler = new HttpClientHandler
        {
            UseProxy = false,
            ServerCertificateCustomValidationCallback = certificateHandler
                .VerifyCertificateSpecifyRemoteAddressFunc(fqdn),
        };

        var httpClient = new HttpClient(handler);
        // An infinite timeout leaves per-request limits to the cancellation tokens built in
        // SendRequestAsync.
        httpClient.Timeout = Timeout.InfiniteTimeSpan;

        return httpClient;
    }

    private HttpResponseMessage CleanupHttpResponse(HttpResponseMessage response)
    {
        // Allowed values are copied out first, because Clear would otherwise remove them too.
        var allowedHeaders = new Dictionary<string, IEnumerable<string>>();
        foreach (var headerName in AllowedHttpResponseHeaders)
        {
            if (response.Headers.TryGetValues(headerName, out var values))
            {
                allowedHeaders[headerName] = values;
            }
        }

        // Only response headers are cleared; the content headers on response.Content, such as
        // Content-Type, stay.
        response.Headers.Clear();
        foreach (var header in allowedHeaders)
        {
            response.Headers.Add(header.Key, header.Value);
        }

        return response;
    }

    /// <summary>
    /// Double-checked initialization. The fast path reads under the read lock; otherwise it waits
    /// up to 45 s for the build semaphore, checks again, builds outside the reader-writer lock
    /// because the build awaits, and publishes under the write lock. With throwOnFailure false, a
    /// timeout or build failure returns null instead of throwing.
    /// </summary>
    private async Task<FsConfigSet?> GetOrInitializeConfigAsync(bool throwOnFailure = true)
    {
        configReadLocker.EnterReadLock();
        try
        {
            if (configSetUnsafe != null)
                return configSetUnsafe;
        }
        finally
        {
            configReadLocker.ExitReadLock();
        }

        // A caller queued behind a slow build can time out here, since the certificate download
        // alone may take up to 45 s. This return comes before the try, so the semaphore is
        // released only when it was actually acquired.
        if (!await configBuildLocker.WaitAsync(configInitializationTimeout).ConfigureAwait(false))
        {
            if (throwOnFailure)
                throw new FailedOperationException(WebEntities.ErrorCode.FsNotInitialized,
                    "Timed out waiting for File Store config initialization");
            Log.Warning("Timed out waiting for File Store config initialization");
            return null;
        }
        try
        {
            // Checks again because another caller may have finished building while this one
            // waited.
            configReadLocker.EnterReadLock();
            try
            {
                if (configSetUnsafe != null)
                    return configSetUnsafe;
            }
            finally
            {
                configReadLocker.ExitReadLock();
            }

            // A build failure leaves configSetUnsafe null, so the next caller tries again.
            var configSet = await BuildHttpClientWithConfigAsync().ConfigureAwait(false);

            configReadLocker.EnterWriteLock();
            try
            {
                configSetUnsafe = configSet;
                return configSetUnsafe;
            }
            finally
            {
                configReadLocker.ExitWriteLock();
            }
        }
        catch (Exception e)
        {
            if (throwOnFailure)
                throw;
            Log.Warning("Failed to get/initialize File Store config info: {EMessage}", e.Message);
            return null;
        }
        finally
        {
            configBuildLocker.Release();
        }
    }

    /// <summary>
    /// For non-GET form posts, only the uploaded files are copied, each under the field
    /// "fileToUpload" with its original name. Other form fields are not carried over. Any other
    /// non-GET body is streamed as is, and a GET gets no content.
    /// </summary>
    private HttpRequestMessage CreateProxyHttpRequest(HttpRequest request, Uri uri)
    {
        var requestMessage = new HttpRequestMessage();
        HttpContent? requestContent = null;

        // A GET keeps requestContent null, and the assignment below leaves the message without
        // content.
        if (!HttpMethods.IsGet(request.Method))
        {
            if (request.HasFormContentType)
            {
                // The new multipart content generates its own boundary, so the incoming
                // Content-Type with the old boundary must not override it.
                var requestCollectionContent = new MultipartFormDataContent();

                foreach (var file in request.Form.Files)
                {
                    var streamContent = new StreamContent(file.OpenReadStream());
                    requestCollectionContent.Add(streamContent, "fileToUpload", file.FileName);
                }

                requestContent = requestCollectionContent;
            }
            else
            {
                requestContent = new StreamContent(request.Body);
                requestMessage.Content = requestContent;
            }
        }

        foreach (var header in request.Headers)
        {
            // A header rejected as a request header is tried as a content header, but only when
            // content is already set. In the form case content is still null here, so such
            // headers, including the incoming Content-Type, are dropped.
            if (!requestMessage.Headers.TryAddWithoutValidation(header.Key, header.Value.ToArray()) &&
                requestMessage.Content != null)
            {
                requestMessage.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value.ToArray());
            }
        }

        requestMessage.Content = requestContent;
        // Replaces any Host copied from the incoming request with the File Store's authority.
        requestMessage.Headers.Host = uri.Authority;
        requestMessage.RequestUri = uri;
        requestMessage.Method = new HttpMethod(request.Method);

        return requestMessage;
    }
}
