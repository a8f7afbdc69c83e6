/*
 * Holds a base download URL that OverrideBaseDownloadUrl can replace at runtime.
 */
namespace Dratavo.Connect.FileStoreService.Services.FileManagement;

public interface IFileUrlOverrideService
{
    string   BaseUrlDownload { get; }

    void OverrideBaseDownloadUrl(string baseUrlDownload);
}
