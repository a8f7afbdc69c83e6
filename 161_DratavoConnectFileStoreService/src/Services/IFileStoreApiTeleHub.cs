/*
 * Telemetry hooks that count downloads, uploads, throttled stream lifetimes and throttled bytes
 * transferred.
 */
namespace Dratavo.Connect.FileStoreService.Services;

public interface IFileStoreApiTeleHub
{
    void ThrottledIOstreamCreated();
    void ThrottledIOstreamDisposed();
    void AddThrottledBytesTransfered(long bytesNumber);
    
    void DownloadStarted();
    void UploadStarted();
    
}
