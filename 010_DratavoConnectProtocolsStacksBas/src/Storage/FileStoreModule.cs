/*
 * Downloads files from a file store over HTTPS and serves them through a size-limited,
 * least-recently-used cache keyed by file hash. Server certificates are checked by a handler
 * seeded with a root certificate supplied at runtime. SetFileStoreRootCertificateData must succeed
 * first, because until FsRootCertificate is set every download is refused. The GetFileAsync
 * overloads narrow down to a cancellation token and try the cache first. They fall back to a
 * direct download when no hash is given or the cache yields no stream.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Security;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Caching;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Logging;

// ReSharper disable once CheckNamespace
namespace Dratavo.Connect.Protocols.Stacks.Base.Storage;

public class FileStoreModule
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper<FileStoreModule>();
    
    private readonly CertificateHandler _certificateHandler;
    private readonly int _fileStoreDownloadTimeoutSeconds;
    public X509Certificate2? FsRootCertificate { get; private set; }
    public string? FsRootCertificateData { get; private set; }
    public string? FsRootCertificateForSendingToDevice { get; private set; }
    public string? FsRootCertificateHashSha256 { get; private set; }

    private HttpClient FsHttpClient { get; }
    
    private IFileCache FileCache { get; }

    /// <summary>
    /// The default cache limit is 1024*1024*1024 = 1,073,741,824 bytes (1 GiB); the other limits
    /// are passed to FileCache unchanged.
    /// </summary>
    public FileStoreModule(
        long cacheSizeLimit = 1024L * 1024L * 1024L,
        long minSmallFilesCacheSizeInBytes = 10L * 1024L * 1024L, // 10 MB
        long minFreeSystemMemoryInBytes = 800L * 1024L * 1024L, // 800 MB
        int pooledConnectionLifetimeMinutes = 120,
        int fileStoreDownloadTimeoutSeconds = 100)
    {
        _certificateHandler = new CertificateHandler($"{nameof(FileStoreModule)} root certificate verifier");
        _fileStoreDownloadTimeoutSeconds = fileStoreDownloadTimeoutSeconds;

        var handler = new SocketsHttpHandler
        {
            PooledConnectionLifetime = TimeSpan.FromMinutes(pooledConnectionLifetimeMinutes),
            SslOptions = new SslClientAuthenticationOptions
            {
                RemoteCertificateValidationCallback = _certificateHandler.VerifyCertificate!
            }
        };

        // The client timeout is disabled, so the cancellation token built from the configured
        // seconds is the only time limit on a download.
        FsHttpClient = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };

        FileCache = new FileCache(
            enableFileCaching: true,
            sizeLimitInBytes: cacheSizeLimit,
            minSmallFilesCacheSizeInBytes: minSmallFilesCacheSizeInBytes,
            minFreeSystemMemoryInBytes: minFreeSystemMemoryInBytes,
            evictionPolicy: FileCacheEvictionPolicy.LeastRecentlyUsed);
    }

    public void SetFileStoreRootCertificateData(FileType rootCertificateInfo)
    {
        try
        {
            Log.Info($"Using File Store root certificate with hash {rootCertificateInfo.Sha256}");
            byte[] rootCertificateBytes = rootCertificateInfo.ContentFromBase64ToBytes();
            // The certificate is parsed before any field changes, so unparseable input leaves the
            // previous state intact; the exception is logged, not rethrown.
            FsRootCertificate = new X509Certificate2(rootCertificateBytes);
            // The same bytes are kept in three forms: as UTF-8 text, as Base64 for sending to
            // devices, and as a Base64 SHA-256 digest.
            FsRootCertificateData = Encoding.UTF8.GetString(rootCertificateBytes);
            FsRootCertificateForSendingToDevice = Convert.ToBase64String(rootCertificateBytes);
            var certificateHashBytes = SHA256.HashData(rootCertificateBytes);
            FsRootCertificateHashSha256 = Convert.ToBase64String(certificateHashBytes);
            // Clearing before adding leaves the new root as the handler's sole CA entry. This runs
            // only after every field above has been set.
            _certificateHandler.ClearCACertificates();
            _certificateHandler.AddCACertificate(FsRootCertificate);
        }
        catch (Exception e)
        {
            Log.Error($"Exception when setting File Store root certificate data", e);
        }
    }

    public async Task<Stream> GetFileAsync(string fileUrl, string fileHash)
    {
        return await GetFileAsync(fileUrl, fileHash, _fileStoreDownloadTimeoutSeconds);
    }

    public async Task<Stream> GetFileAsync(string fileUrl, string fileHash, int timeoutSeconds)
    {
        // The token source is disposed once the download finishes. With the default setting, a
        // download may run up to 100 seconds before it is cancelled.
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds));
        return await GetFileAsync(fileUrl, fileHash, cts.Token);
    }

    public async Task<Stream> GetFileAsync(string fileUrl, string fileHash, CancellationToken cancellationToken)
    {
        var fileData = CachedData<string>.EmptyData;

        // An empty hash skips the cache entirely, because the hash is the cache key.
        if (FileCache.IsEnabled && !string.IsNullOrEmpty(fileHash))
        {
            fileData = await FileCache.GetOrAddAsync(fileHash, () => RetrieveFileFromFsAsync(fileUrl, cancellationToken));
        }

        // If it's not in the cache and caching is either not enabled, or the file is too large to fit in cache, then just retrieve it from the File Store without caching
        if (fileData.Stream is null || fileData.Metadata is null)
        {
            // Also reached when a fetch made through the cache produced no stream, so a failed
            // download is tried a second time.
            fileData = await RetrieveFileFromFsAsync(fileUrl, cancellationToken);
        }

        return fileData.Stream!;
    }

    private async Task<CachedData<string>> RetrieveFileFromFsAsync(string fileUrl, CancellationToken cancellationToken)
    {
        if (FsRootCertificate == null)
        {
            Log.Warn("Unable to retrieve file from File Store: Root certificate is missing");
            return CachedData<string>.EmptyData;
        }

        Stream? dataStream = null;

        try
        {
            // The whole body is read into memory before it is wrapped in a stream. Cancellation
            // and HTTP or TLS errors are logged here and leave dataStream null.
            var content = await FsHttpClient.GetByteArrayAsync(fileUrl, cancellationToken).ConfigureAwait(false);
            dataStream = new MemoryStream(content);
        }
        catch (Exception e)
        {
            Log.Error($"Fail to retrieve file from FS at url {fileUrl}", e);
        }

        return new CachedData<string>(string.Empty, dataStream);
    }
}
