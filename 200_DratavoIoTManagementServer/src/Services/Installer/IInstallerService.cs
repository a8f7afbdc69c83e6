using Dratavo.IoT.Common.Databases;
using Dratavo.IoT.Common.Definitions.FileStoreModels;

namespace Dratavo.IoT.ManagementServer.Services.Installer;

/// <summary>
/// Installer file upload, table statistics and encryption key access are grouped here. All members
/// are asynchronous.
/// </summary>
public interface IInstallerService
{
    /// <summary>
    /// Uploads the installer file to the File Store service and extracts its uuid
    /// </summary>
    /// <returns>The uuid installer uuid</returns>
    Task<FileStoreType> UploadAndGetNewInstallerFileAsync();

    /// <summary>
    /// This will get the latest and single database size and rows for installer table
    /// </summary>
    /// <returns>Disk size and count of rows</returns>
    ValueTask<DBTableStats> GetTableStats();

    /// <summary>
    /// Returns encryption key decrypted and in base64 string format
    /// </summary>
    /// <returns></returns>
    Task<string> GetEncryptionKeyDecryptedBase64Async();

    /// <summary>
    /// Returns true if package upload to file store is complete
    /// </summary>
    /// <returns></returns>
    Task<bool> WaitForPackageUploadToFileStoreToCompleteAsync();
}
