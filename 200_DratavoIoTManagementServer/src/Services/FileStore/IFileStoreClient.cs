using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Definitions.FileStoreModels;
using Dratavo.IoT.Common.HealthCheck;

namespace Dratavo.IoT.ManagementServer.Services.FileStore;

/// <summary>
/// Most upload, insert, delete and metadata members take the CancellationToken as their first
/// parameter rather than their last. Several also end in long lists of optional parameters, so
/// named arguments keep calls unambiguous.
/// </summary>
public interface IFileStoreClient
{
    /// <summary>
    /// Add Subscription and sets up to start waiting for certificates generated token.
    /// </summary>
    void Run();

    /// <summary>
    /// Gets the File Store Certificate Thumbprint and Subject
    /// </summary>
    /// <returns>A stream containing the content of the file associated with the specified token or null if not found.</returns>
    Task<byte[]> GetFileStoreCertificateAsync();

    /// <summary>
    /// Deletes a file with the specified token from the blob storage.
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <param name="token">The unique token identifying the file to delete. Cannot be null or empty.</param>
    /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
    Task DeleteFileAsync(CancellationToken cancellationToken, string token);

    /// <summary>
    /// Attempts to delete multiple files identified by their tokens.
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <param name="fileTokens">A collection of file tokens identifying the files to delete.</param>
    /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
    Task<bool> DeleteMultipleFilesAsync(CancellationToken cancellationToken, IEnumerable<string> fileTokens);

    /// <summary>
    /// Uploads the specified string content to storage with the given file name and optional file purpose.
    /// Strings are uploaded as UTF-8 encoded files.
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <param name="stringContent">The string content to upload. Cannot be null.</param>
    /// <param name="fileName">The name to assign to the uploaded file. Cannot be null, empty, or consist only of whitespace.</param>
    /// <param name="filePurpose">The intended purpose of the file, used for organizational or access control purposes. The default value is Unspecified.</param>
    /// <param name="description"></param>
    /// <param name="userVisible"></param>
    /// <param name="removalDate"></param>
    /// <param name="removalAllowedFromFS"></param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the token or identifier of the uploaded file.</returns>
    Task<FileStoreType> UploadStringContentAsync(CancellationToken cancellationToken, string stringContent,
        string fileName, FileStoreFilePurpose filePurpose = FileStoreFilePurpose.Unspecified,
        string? description = null, bool userVisible = true, DateTimeOffset? removalDate = null,
        bool? removalAllowedFromFS = null);

    /// <summary>
    /// Uploads the specified byte content to storage with the given file name and optional file purpose.
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <param name="bytes">The binary content to upload. Cannot be null.</param>
    /// <param name="fileName">The name to assign to the uploaded file. Cannot be null, empty, or consist only of whitespace.</param>
    /// <param name="filePurpose">The intended purpose of the file, used for organizational or access control purposes. The default value is Unspecified.</param>
    /// <param name="description"></param>
    /// <param name="userVisible"></param>
    /// <param name="removalDate"></param>
    /// <param name="overwrite"></param>
    /// <param name="removalAllowedFromFS"></param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the token or identifier of the uploaded file.</returns>
    Task<FileStoreType> UploadByteContentAsync(CancellationToken cancellationToken, byte[] bytes,
        string fileName, FileStoreFilePurpose filePurpose = FileStoreFilePurpose.Unspecified,
        string? description = null, bool userVisible = true, DateTimeOffset? removalDate = null, bool? overwrite = null,
        bool? removalAllowedFromFS = null);

    /// <summary>
    /// Uploads a new file by reading binary data from a stream.
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <param name="stream">The stream containing the binary data to upload. Cannot be null.</param>
    /// <param name="fileName">The name to assign to the uploaded file. Cannot be null or empty.</param>
    /// <param name="filePurpose">Specifies the intended purpose for the file being uploaded.</param>
    /// <param name="description"></param>
    /// <param name="userVisible"></param>
    /// <param name="removalDate"></param>
    /// <param name="overwrite"></param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the token or identifier of the uploaded file.</returns>
    /// <exception cref="ArgumentNullException">Thrown if <paramref name="stream"/> is null or if <paramref name="fileName"/> is null.</exception>
    Task<FileStoreType> UploadStreamContentAsync(CancellationToken cancellationToken, Stream stream,
        string fileName, FileStoreFilePurpose filePurpose = FileStoreFilePurpose.Unspecified,
        string? description = null, bool userVisible = true, DateTimeOffset? removalDate = null,
        bool? overwrite = null);

    /// <summary>
    /// Inserts the specified string content at the specified offset within an existing file.
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <param name="stringContent">The string content to insert. Cannot be null.</param>
    /// <param name="fileName">The name of the existing file into which the string content will be inserted. Cannot be null, empty, or consist only of
    /// whitespace.</param>
    /// <param name="token">The token unique token identifier associated with the root of the multipart file being updated. Cannot be null or empty.</param>
    /// <param name="contentOffset">The zero-based index in the file at which to insert the string content. Must be a non-negative integer and cannot exceed
    /// the length of the file. The default is null for <paramref name="contentOffset"/> which means append the new content.</param>
    /// <returns>A task that represents the asynchronous insert operation. The task result contains the token or identifier for the inserted content.</returns>
    Task<FileStoreType> InsertStringContentAsync(CancellationToken cancellationToken, string stringContent,
        string fileName, string token,
        long? contentOffset = null);

    /// <summary>
    /// Inserts the specified byte sequence at the specified offset within an existing file.
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <param name="bytes">The byte array containing the data to insert. Cannot be null.</param>
    /// <param name="fileName">The name of the existing file into which the bytes will be inserted. Cannot be null, empty, or consist only of
    /// whitespace.</param>
    /// <param name="token">The token unique token identifier associated with the root of the multipart file being updated. Cannot be null or empty.</param>
    /// <param name="contentOffset">The zero-based index in the file at which to insert the bytes. Must be a non-negative integer and cannot exceed the length
    /// of the file. The default is null for <paramref name="contentOffset"/> which means append the new content.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the token or identifier for the inserted content.</returns>
    Task<FileStoreType> InsertByteContentAsync(CancellationToken cancellationToken, byte[] bytes, string fileName,
        string token, long? contentOffset = null);

    /// <summary>
    /// Updates the metadata information of a file in the file store using the specified update request.
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <param name="updateRequest">The metadata update request containing the file identifier and new metadata values. Cannot be null.</param>
    /// <returns>A task that represents the asynchronous update operation.</returns>
    Task UpdateFileInfoAsync(CancellationToken cancellationToken, FileMetadataUpdateRequest updateRequest);

    /// <summary>
    /// Deploys a collection of certificates asynchronously to the underlying certificate store.
    /// </summary>
    /// <param name="certificates">The array of certificates, encoded in Base64 format, to be deployed. Cannot be null or empty.</param>
    /// <param name="cancellationToken">A cancellation token that can be used to cancel the deployment operation. The default value is None.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains <see langword="true"/> if the
    /// certificates were deployed successfully; otherwise, <see langword="false"/>.</returns>
    Task<bool> DeployCertificatesAsync(CertificateBase64Dto[] certificates, CancellationToken cancellationToken);

    /// <summary>
    /// Activates one or more trusted certificates asynchronously.
    /// </summary>
    /// <param name="systemRootCertificateThumbprint">The thumbprint of the system root certificate to activate. Cannot be null or empty.</param>
    /// <param name="httpRootCertificateThumbprint">The thumbprint of the HTTP root certificate to activate. Cannot be null or empty.</param>
    /// <param name="httpServerCertificateThumbprint">The thumbprint of the HTTP server certificate to activate. Cannot be null or empty.</param>
    /// <param name="cancellationToken"></param>
    /// <returns>A task that represents the asynchronous operation. The task result contains <see langword="true"/> if all
    /// certificates are successfully activated; otherwise, <see langword="false"/>.</returns>
    Task<bool> ActivateCertificatesAsync(string systemRootCertificateThumbprint, string httpRootCertificateThumbprint,
        string httpServerCertificateThumbprint, CancellationToken cancellationToken);

    /// <summary>
    /// Sends an HTTP request of the specified method to the given URL and returns the response message.
    /// </summary>
    /// <param name="method">The HTTP method to use for the request (e.g., GET, POST, PUT, DELETE).</param>
    /// <param name="url">The absolute URL to which the request will be sent. Cannot be null or empty.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the HTTP response message returned by
    /// the server.</returns>
    Task<HttpResponseMessage> SendRequestAsync(HttpMethod method, string url);

    /// <summary>
    /// Forwards the specified HTTP request to the file store service asynchronously and returns the response from the
    /// file store service.
    /// </summary>
    /// <remarks>The request will be routed to the file store service's <strong>authenticated</strong>/<strong>untokenized API</strong> by default.</remarks>
    /// <param name="request">The HTTP request to be forwarded to the file store service. Cannot be null.</param>
    /// <param name="provideDirectFileStoreUrl"> If true, returns a direct URL to the file (absolute). Otherwise, returns a relative URL (relative).
    /// Defaults to false.</param>
    /// <param name="relativeDownloadUrl"> If true, the returned download URL will start with a reference to the Model Server.
    /// <br/><strong>This is useful</strong> for displaying download URLs that will work from within the browser window.
    /// <br/><br/><strong>Note</strong> that this only has an effect when <see cref="provideDirectFileStoreUrl"/> is set to <c>false</c>. Defaults to <c>false</c>.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a
    /// <see cref="HttpResponseMessage"/> representing the response from the file store service.</returns>
    Task<HttpResponseMessage> ForwardRequestAsync(Microsoft.AspNetCore.Http.HttpRequest request, bool provideDirectFileStoreUrl = false, bool relativeDownloadUrl = false);

    /// <summary>
    /// Resets the cached root certificate information by clearing the internally stored thumbprint and subject values.
    /// </summary>
    /// <returns></returns>
    void ResetRootHttpCertificate();

    /// <summary>
    /// Converts a file store URL using the given endpoint. The return type is a non-nullable
    /// string.
    /// </summary>
    string FileStoreUrlIntoMsUrl(string fsUrl, string endpoint);
    /// <summary>
    /// The snapshot array is declared non-nullable while the error message is nullable, so callers
    /// should check the message as well as the snapshots.
    /// </summary>
    Task<(HealthCheckState[] StatusSnapshots, string? ErrorMessage)> GetHealthCheckStateAsync();

    /// <summary>
    /// Changes (or attempts to change) the removal date of the specified templates/system files to 1 hour after the
    /// call to this method is made.
    /// This allows the FileStore services to remove the temporary files after 1 hour.
    /// </summary>
    /// <remarks>If the <paramref name="throwException"/> parameter is false (the default) exceptions may internally occur within this method but
    /// these are swallowed/ignored.This method returns true if the call to the FileStore service was successful and returns false in all other situations.</remarks>
    /// <param name="cancellationToken"></param>
    /// <param name="fileTokens">An array of unique tokens identifying the temporary files that should have their removal date/time changed.</param>
    /// <param name="throwException">Indicates whether to throw an exception if a File Store API fails.</param>
    /// <returns>True if the pertinent File Store API call was successful, otherwise false.</returns>
    /// <exception cref="ArgumentException"></exception>
    Task<bool> SetToRemoveIn1HourAsync(CancellationToken cancellationToken, string[] fileTokens, bool throwException = true);

    /// <summary>
    /// Asynchronously retrieves metadata information about a file identified by the specified token.
    /// </summary>
    /// <param name="token">The unique token that identifies the file for which to retrieve information. Cannot be null or empty.</param>
    /// <param name="checkCertificate"></param>
    /// <returns>A <see cref="Task{FileStoreType}"/> that represents the asynchronous operation. The task result contains a <see
    /// cref="FileStoreType"/> object with metadata about the file, or <see langword="null"/> if the file is not found.</returns>
    Task<FileStoreType> GetFileInfoByTokenAsync(string token, bool checkCertificate = false);

    /// <summary>
    /// Prefixes the specified relative URL with the base URL of the system.
    /// </summary>
    /// <param name="relativeUrl">The relative URL to which the base URL will be prepended. Cannot be null, empty, or consist only of whitespace.</param>
    /// <returns>The absolute URL formed by prepending the base URL to the specified relative URL.</returns>
    string PrependBaseToRelativeUrl(string relativeUrl);

    /// <summary>
    /// Downloads a file from a specified URL and returns its content as a Base64-encoded string.
    /// </summary>
    /// <param name="fileUrl">The URL of the file to download. Cannot be null or empty.</param>
    /// <param name="expectedSha256Hex">The expected SHA-256 hash of the file, represented as a hexadecimal string. If provided, the file's hash will be
    /// verified against this value.</param>
    /// <param name="cancellationToken">A cancellation token that can be used to cancel the operation.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the file content as a Base64-encoded string.</returns>
    /// <exception cref="Exception">Thrown if the downloaded file size does not match the size returned by the server.</exception>
    Task<string> DownloadFileBase64Async(string fileUrl, string? expectedSha256Hex, CancellationToken cancellationToken);

    /// <summary>
    /// Downloads a file from a specified URL and returns its content as a byte array.
    /// </summary>
    /// <param name="fileUrl">The URL of the file to download. Cannot be null or empty.</param>
    /// <param name="expectedSha256Hex">An optional SHA-256 hash of the file, represented as a hexadecimal string. If provided, the file's hash will be
    /// verified against this value. If not provided, no hash verification will be performed.</param>
    /// <param name="cancellationToken">A cancellation token that can be used to cancel the operation.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the file content as a byte array.</returns>
    /// <exception cref="Exception">Thrown if the downloaded file size does not match the size returned by the server.</exception>
    Task<byte[]> DownloadFileBytesAsync(string fileUrl, string? expectedSha256Hex, CancellationToken cancellationToken);
}
