using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.Common.HealthCheck;
using System.Net.Http;

namespace Dratavo.Connect.ManagementServer.Services.FileStore;

/// <summary>
/// Talks to the ManagementServer's internal FileStore.
/// </summary>
public interface IFileStoreClient
{
    /// <summary>
    /// Starts the client; the other members depend on it having run.
    /// </summary>
    void Run();

    /// <exception cref="FileStoreClientException">When the certificate could not be downloaded. </exception>
    Task<byte[]> GetFileStoreCertificateAsync();

    /// <summary>
    /// The token identifies the file in the FileStore.
    /// </summary>
    Task DeleteFileAsync(CancellationToken cancellationToken, string token);

    /// <summary>
    /// Returns false if the batch delete did not succeed.
    /// </summary>
    Task<bool> DeleteMultipleFilesAsync(CancellationToken cancellationToken, IEnumerable<string> fileTokens);

    /// <summary>
    /// Uploads text as a new file. userVisible defaults to true, and removalDate, when set,
    /// schedules the file's deletion.
    /// </summary>
    Task<FileStoreType> UploadStringContentAsync(
        CancellationToken cancellationToken,
        string stringContent,
        string fileName,
        FileStoreFilePurpose filePurpose = default,
        string? description = null,
        bool userVisible = true,
        DateTimeOffset? removalDate = null,
        bool? removalAllowedFromFS = null);

    /// <summary>
    /// Same as the string upload, but overwrite lets an existing file be replaced.
    /// </summary>
    Task<FileStoreType> UploadByteContentAsync(
        CancellationToken cancellationToken,
        byte[] bytes,
        string fileName,
        FileStoreFilePurpose filePurpose = default,
        string? description = null,
        bool userVisible = true,
        DateTimeOffset? removalDate = null,
        bool? overwrite = null,
        bool? removalAllowedFromFS = null);

    /// <summary>
    /// Streams the content instead of buffering it; the caller keeps ownership of the stream.
    /// </summary>
    Task<FileStoreType> UploadStreamContentAsync(
        CancellationToken cancellationToken,
        Stream stream,
        string fileName,
        FileStoreFilePurpose filePurpose = default,
        string? description = null,
        bool userVisible = true,
        DateTimeOffset? removalDate = null,
        bool? overwrite = null);

    /// <summary>
    /// Append content to a unfinalized file.
    /// </summary>
    /// <param name="stringContent">content to be appended to file</param>
    /// <param name="token">token of the file to be appended, which is not finished and in the temp folder</param>
    Task<FileStoreType> InsertStringContentAsync(
        CancellationToken cancellationToken,
        string stringContent,
        string fileName,
        string token,
        long? contentOffset = null);

    /// <summary>
    /// Append content to a unfinalized file.
    /// </summary>
    /// <param name="bytes">content to be appended to file</param>
    /// <param name="token">token of the file to be appended, which is not finished and in the temp folder</param>
    Task<FileStoreType> InsertByteContentAsync(
        CancellationToken cancellationToken,
        byte[] bytes,
        string fileName,
        string token,
        long? contentOffset = null);

    /// <summary>
    /// Changes only the file's metadata; the content stays as it is.
    /// </summary>
    Task UpdateFileInfoAsync(
        CancellationToken cancellationToken,
        FileMetadataUpdateRequest updateRequest);

    /// <returns>true for success</returns>
    Task<bool> DeployCertificatesAsync(
        CertificateBase64Dto[] certificates,
        CancellationToken cancellationToken);

    /// <returns>true for success</returns>
    Task<bool> ActivateCertificatesAsync(
        string? systemRootCertificateThumbprint,
        string? httpRootCertificateThumbprint,
        string? httpServerCertificateThumbprint,
        CancellationToken cancellationToken);

    /// <exception cref="HttpRequestException"/>
    /// <exception cref="InvalidOperationException">Thrown when FileStore is disabled</exception>
    Task<HttpResponseMessage> SendRequestAsync(HttpMethod method, string url);

    /// <exception cref="HttpRequestException"/>
    /// <exception cref="InvalidOperationException">Thrown when FileStore is disabled</exception>
    Task<HttpResponseMessage> ForwardRequestAsync(HttpRequest request, bool provideDirectFileStoreUrl = false, bool relativeDownloadUrl = false);

    /// <summary>
    /// Resets the stored root HTTP certificate so it is fetched again.
    /// </summary>
    void ResetRootHttpCertificate();

    /// <summary>
    /// Rewrites a FileStore URL into a URL under the given management server endpoint.
    /// </summary>
    string FileStoreUrlIntoMsUrl(string fsUrl, string endpoint);

    /// <summary>
    /// Returns the health states plus an error message, which is null when there is none.
    /// </summary>
    Task<(HealthCheckState[] healthCheckStates, string? errorMessage)> GetHealthCheckStateAsync();
    /// <summary>
    /// Schedules files for removal one hour later; when throwException is false, failure is
    /// reported by returning false.
    /// </summary>
    Task<bool> SetToRemoveIn1HourAsync(CancellationToken cancellationToken, string[] fileTokens, bool throwException = true);

    /// <summary>
    /// Download the FileStore's database entry of a file.
    /// Does not download the file itself.
    /// </summary>
    /// <param name="checkCertificate">Verify that the <paramref name="token">token</paramref> is part of a deployed certificate.</param>
    Task<FileStoreType> GetFileInfoByTokenAsync(string token, bool checkCertificate = false);

    /// <summary>
    /// Prepend the relative url with the file store base url
    /// </summary>
    /// <param name="relativeUrl">relative url to append to the base of the filestore</param>
    /// <returns>a valid file store url or the url itself as is if the relative url is already a file store url</returns>
    string PrependBaseToRelativeUrl(string relativeUrl);

    /// <summary>
    /// Downloads a file from file store using its URL, verifies its SHA-256, and returns its contents as Base64.
    /// </summary>
    /// <param name="fileUrl">FileStore URL (or relative path starting with "/") to fetch from.</param>
    /// <param name="expectedSha256Hex">Expected SHA-256 in hex (case-insensitive). Verified before returning.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <param name="timeout">
    /// Optional per-call timeout that lets callers override the HttpClient's default timeout.
    /// If set, enforced via the passed <paramref name="cancellationToken"/>.
    /// </param>
    /// <returns>Base64-encoded file contents (no data-URI prefix).</returns>
    /// <exception cref="FileStoreClientException">
    /// Thrown when the __Host-HttpClient certificate is unavailable or expired while using a path-only URL.
    /// </exception>
    /// <exception cref="InvalidOperationException">
    /// Thrown when the FileStore URL is not a valid http(s) URL or SHA-256 verification fails.
    /// </exception>
    /// <exception cref="HttpRequestException">
    /// Thrown on HTTP failures (non-success status codes or transport issues).
    /// </exception>
    Task<string> DownloadFileBase64Async(
        string fileUrl,
        string expectedSha256Hex,
        CancellationToken cancellationToken,
        TimeSpan? timeout = null);

    /// <summary>
    /// Downloads a file from FileStore using its URL, verifies its SHA-256, and returns
    /// the raw bytes of the file.
    /// </summary>
    /// <param name="fileUrl">FileStore URL (or relative path starting with "/") to fetch from.</param>
    /// <param name="expectedSha256Hex">Expected SHA-256 in hex (case-insensitive). Verified before returning the bytes.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <param name="timeout">
    /// Optional per-call timeout that lets callers override the HttpClient's default timeout.
    /// If set, enforced via the passed <paramref name="cancellationToken"/>.
    /// </param>
    /// <returns>The raw file bytes.</returns>
    /// <exception cref="FileStoreClientException">
    /// Thrown when the __Host-HttpClient certificate is unavailable or expired while using a path-only URL.
    /// </exception>
    /// <exception cref="InvalidOperationException">
    /// Thrown when the FileStore URL is not a valid http(s) URL or SHA-256 verification fails.
    /// </exception>
    /// <exception cref="HttpRequestException">
    /// Thrown on HTTP failures (non-success status codes or transport issues).
    /// </exception>
    Task<byte[]> DownloadFileBytesAsync(
        string fileUrl,
        string expectedSha256Hex,
        CancellationToken cancellationToken,
        TimeSpan? timeout = null);
}
