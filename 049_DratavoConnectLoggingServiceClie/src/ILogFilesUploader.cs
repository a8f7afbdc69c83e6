namespace Dratavo.Connect.LoggingService.Client.Buffer;

public interface ILogFilesUploader
{
    /// <summary>
    /// Close the logs uploader
    /// </summary>
    void Close();

    /// <summary>
    /// LoggingQueue calls this after every flush to send the archives that are waiting.
    /// </summary>
    void UploadLogs();
}
