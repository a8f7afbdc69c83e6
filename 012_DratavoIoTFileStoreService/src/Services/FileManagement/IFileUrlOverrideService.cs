/*
 * Holds a download base URL that callers can replace at runtime.
 */
namespace Dratavo.IoT.FileStoreService.Services.FileManagement
{
    public interface IFileUrlOverrideService
    {
        string BaseUrlDownload { get; }
        void OverrideBaseDownloadUrl(string baseUrlDownload);
    }
}
