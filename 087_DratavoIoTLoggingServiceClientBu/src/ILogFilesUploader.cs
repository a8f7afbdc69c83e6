/*
 * Uploads compressed log files; LoggingQueue calls UploadLogs after compressing and Close at
 * shutdown.
 */
namespace Dratavo.IoT.LoggingService.Client.Buffer;

public interface ILogFilesUploader
{
    void Close();
    void UploadLogs();
}
