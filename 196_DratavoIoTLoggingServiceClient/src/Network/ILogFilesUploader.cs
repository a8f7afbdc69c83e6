namespace Dratavo.IoT.LoggingService.Client.Network
{
    /// <summary>
    /// Uploads the log files of a directory.
    /// </summary>
    public interface ILogFilesUploader
    {
        void Close();
        /// <summary>
        /// This takes the path of the folder whose log files are sent.
        /// </summary>
        void UploadLogs(string directory);
    }
}
