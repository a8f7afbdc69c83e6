using Dratavo.IoT.Common.Caching;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.Logging;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Dratavo.IoT.Protocols.Stacks.Base.Storage;

/// <summary>
/// File Store module for different
/// File Service Protocols.
/// </summary>
public class FileStoreModule
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper<FileStoreModule>();
    private readonly CertificateHandler _certificateHandler;
    private readonly int _fileStoreDownloadTimeoutSeconds;

    #region FSRootCert

    /// <summary>
    /// Remains null until SetFileStoreRootCertificateData succeeds; while it is null every download
    /// is refused.
    /// </summary>
    public X509Certificate2? FsRootCertificate { get; private set; }

    public string? FsRootCertificateData { get; private set; }

    public string? FsRootCertificateForSendingToDevice { get; private set; }

    public string? FsRootCertificateHashSha256 { get; private set; }

    #endregion FSRootCert

    private HttpClient FsHttpClient { get; }

    private IFileCache FileCache { get; }

    /// <summary>
    /// Create module to manage files from File Store to be used by different File Service Protocols.
    /// </summary>
    /// <param name="cacheSizeLimit">Max cache size in bytes</param>
    /// <param name="minSmallFilesCacheSizeInBytes">Min cache size in bytes for small files</param>
    /// <param name="minFreeSystemMemoryInBytes">Min free system memory in bytes thereby not to trigger eviction of files in cache</param>
    /// <param name="pooledConnectionLifetimeMinutes"> Minutes after which an active connection from the pool is no longer used to handle new requests</param>
    /// <param name="fileStoreDownloadTimeoutSeconds"> Timeout for file download in seconds. A value of 0 indicates no limit. Defaults to 100 sec.
    /// Note: Retrieval from cache does not consume that much time how to significantly affect this value. Having 0 value may leave Resp on PA infinite.</param>
    public FileStoreModule(
        long cacheSizeLimit = 1024 * 1024 * 1024,
        long minSmallFilesCacheSizeInBytes = 1024 * 1024 * 10,
        long minFreeSystemMemoryInBytes = 1024 * 1024 * 800,
        int pooledConnectionLifetimeMinutes = 120,
        int fileStoreDownloadTimeoutSeconds = 100
        )
    {
        // Only certificates added through SetFileStoreRootCertificateData pass the TLS check made
        // by this handler.
        _certificateHandler = new("FileStoreModule root certificate verifier");
        _fileStoreDownloadTimeoutSeconds = fileStoreDownloadTimeoutSeconds;

        // Since http client factory is not used, the pooled connection lifetime of the
        // http client handler is set explicitly.
        // Note: Infinite here leads to permanent storage of connections which is bad. The APIs which use FileStoreModule need to specify lifetime as per their app needs
        var socketsHttpHandler = new SocketsHttpHandler()
        {
            PooledConnectionLifetime = TimeSpan.FromMinutes(pooledConnectionLifetimeMinutes),
            SslOptions = new()
            {
                RemoteCertificateValidationCallback = _certificateHandler.VerifyCertificate,
            },
        };
        // A zero timeout in the methods below means no cancellation at all, because the client
        // itself never times out.
        FsHttpClient = new(socketsHttpHandler)
        {
            Timeout = Timeout.InfiniteTimeSpan, // Overall timeout not needed - manage full operation timeout at the caller level
        };

        // The cache is keyed by file hash and evicts the least frequently used files first when
        // size or free-memory limits are reached.
        FileCache = new FileCache(
            true,
            cacheSizeLimit,
            minSmallFilesCacheSizeInBytes,
            minFreeSystemMemoryInBytes,
            FileCacheEvictionPolicy.LessFrequentlyUsedEvicted);
    }

    /// <summary>
    /// Sets the File Store root certificate byte data and string data.
    /// </summary>
    /// <param name="rootCertificateInfo">
    /// <para/><see cref="FileType"/> containing the File Store root certificate and it's hash.
    /// </param>
    public void SetFileStoreRootCertificateData(FileType rootCertificateInfo)
    {
        // Errors are logged and swallowed, so a bad certificate leaves earlier property values in
        // place and the caller sees no failure.
        try
        {
            Log.Info($"Using File Store root certificate with hash {rootCertificateInfo.Sha256}");

            var certificateDataInBytes = rootCertificateInfo.ContentFromBase64ToBytes();
            FsRootCertificate = new X509Certificate2(certificateDataInBytes);
            // Assumes the certificate bytes are text, for example PEM; binary DER data would not
            // give readable text here.
            FsRootCertificateData = Encoding.UTF8.GetString(certificateDataInBytes);

            FsRootCertificateForSendingToDevice = Convert.ToBase64String(certificateDataInBytes);
            var hashOfFsRootCertificate = SHA256.HashData(certificateDataInBytes);
            // Holds the Base64 of the SHA-256 digest of the raw bytes, for example a 32-byte
            // digest becomes a 44-character string.
            FsRootCertificateHashSha256 = Convert.ToBase64String(hashOfFsRootCertificate);

            _certificateHandler.AddCACertificate(FsRootCertificate);
        }
        catch (Exception ex)
        {
            Log.Error("Exception when setting File Store root certificate data", ex);
        }
    }

    /// <summary>
    /// Get file either from file cache using its hash as key or from File Store at url provided in file store.
    /// </summary>
    /// <param name="fileUrl"></param>
    /// <param name="fileHash"></param>
    /// <returns></returns>
    public async Task<Stream?> GetFileAsync(string fileUrl, string fileHash)
        => await GetFileAsync(fileUrl, fileHash, _fileStoreDownloadTimeoutSeconds);

    /// <summary>
    /// Get file either from file cache using its hash as key or from File Store at url provided in file store.
    /// </summary>
    /// <param name="fileUrl"></param>
    /// <param name="fileHash"></param>
    /// <param name="timeoutSeconds">
    /// <para/>Operation timeout in seconds.
    /// <para/>
    /// <para/>A value of 0 indicates no limit. Retrieval from cache does not consume that much time how to significantly affect this value.
    /// Having 0 value may leave Resp on PA infinite.
    /// </param>
    /// <returns>File content or null if the file cannot be fetched.</returns>
    public async Task<Stream?> GetFileAsync(string fileUrl, string fileHash, int timeoutSeconds)
    {
        // The token source is disposed once the awaited download finishes, so the returned stream
        // must not depend on the token.
        using var cts = timeoutSeconds > 0
            ? new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds))
            : new CancellationTokenSource();

        return await GetFileAsync(fileUrl, fileHash, cts.Token);
    }

    /// <summary>
    /// Gets the file.
    /// </summary>
    /// <param name="fileUrl">The file URL.</param>
    /// <param name="fileHash">The file hash.</param>
    /// <returns></returns>
    public async Task<Stream?> GetFileAsync(string fileUrl, string fileHash, CancellationToken cancellationToken)
    {
        var cachedData = CachedData<string>.EmptyData;

        // An empty hash skips the cache, because it cannot serve as a key; the file is then always
        // downloaded.
        if (FileCache.IsEnabled && !string.IsNullOrEmpty(fileHash))
        {
            cachedData = await FileCache.GetOrAddAsync(fileHash, () =>
            {
                return RetrieveFileFromFsAsync(fileUrl, cancellationToken);
            });
        }

        // A cache miss or a failed fill falls through to one direct download, so a failing URL may
        // be requested twice.
        if (cachedData.Stream is null || cachedData.Metadata is null)
        {
            // On something went wrong while fetching the file from cache (only when cache is enabled), try again
            cachedData = await RetrieveFileFromFsAsync(fileUrl, cancellationToken);
        }

        return cachedData.Stream;
    }

    /// <summary>
    /// Never throws; on failure it returns data with a null stream, which callers treat as "not
    /// fetched".
    /// </summary>
    private async Task<CachedData<string>> RetrieveFileFromFsAsync(string fileUrl, CancellationToken cancellationToken)
    {
        if (FsRootCertificate is null)
        {
            Log.Warn($"Unable to retrieve file from File Store: Root certificate is missing");
            return CachedData<string>.EmptyData;
        }

        Stream? dataStream = null;
        try
        {
            // Note: fsClient.GetStreamAsync(url) is much slower than reading to bytearray first
            var content = await FsHttpClient.GetByteArrayAsync(fileUrl, cancellationToken).ConfigureAwait(false);
            // The whole file is held in memory; a large file costs its full size in RAM before it
            // is cached.
            dataStream = new MemoryStream(content);
        }
        catch (Exception ex)
        {
            Log.Error($"Fail to retrieve file from FS at url {fileUrl}", ex);
        }

        // The metadata is empty rather than null, so a successful download is not retried by the
        // check in GetFileAsync.
        return new(string.Empty, dataStream);
    }
}
