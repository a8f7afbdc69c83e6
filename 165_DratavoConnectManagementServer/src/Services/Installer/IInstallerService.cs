using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Databases;
using Dratavo.Connect.Common.Definitions.FileStoreModels;

namespace Dratavo.Connect.ManagementServer.Services.Installer;

/// <summary>
/// Manages handling the Installer files for multiple platforms.
/// </summary>
public interface IInstallerService
{
    /// <summary>
    /// Uploads all installer files to the file store.
    /// </summary>
    Task UploadInstallerFilesAsync();
    /// <summary>
    /// Uploads package to FileStore based on specified platform.
    /// </summary>
    Task<FileStoreType> UploadAndGetNewInstallerFileAsync(RuntimeIdentifier runtimeIdentifier);

    /// <summary>
    /// Gets the database statistics.
    /// </summary>
    ValueTask<DBTableStats> GetTableStats();

    /// <summary>
    /// Gets decrypted encryption key parameter for installer package used to determine installer ready state.
    /// </summary>
    Task<string?> GetEncryptionKeyDecryptedBase64Async();

    /// <summary>
    /// Waits until installers have been uploaded to the file store before returning.
    /// </summary>
    Task<bool> WaitForPackageUploadToFileStoreToCompleteAsync(RuntimeIdentifier runtimeIdentifier);
}
