using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.SurfBrowser.WindowsModern.Model;

namespace Dratavo.SurfBrowser.WindowsModern.Abstractions
{
    /// <summary>
    /// Downloads of the current user and the download policy of the payload.
    /// </summary>
    public interface IDownloadService
    {
        int AddDownload(DownloadModel downloadModel);

        /// <summary>
        /// This overload finds the download by its id; the next one finds it by its file location.
        /// </summary>
        int UpdateDownloadState(int id, string downloadState, string currentDownloadStatus);

        int UpdateDownloadState(string location, string downloadState, string currentDownloadStatus);

        bool IsDownloadDisabled();

        bool IsAllowedFileType(string type);

        bool IsDownloadLocationSettingsEnabled();

        string GetDownloadLocation();

        bool IsPrintDisabled();

        ICollection<DownloadModel> GetAllDownloads();

        long DeleteDownloadedFile(int downloadedFileId);

        ICollection<DownloadModel> GetFilteredDownloads(string searchTerm);

        int UpdateInterruptedReason(int id, string downloadStatus, string interruptReason);

        /// <summary>
        /// Progress of a running download: bytes so far, percent, time left and total size.
        /// </summary>
        int UpdateRemainingDownloadingState(int id, ulong currentFileSize, ulong currentDownloadPercent, double timeLeft, ulong totalFileSize);

        int UpdateIsDownloadChunk(int id, bool isDownloadChunked);

        /// <summary>
        /// page counts from 0 and count is the page size.
        /// </summary>
        Task<IList<DownloadModel>> GetPaginated(string searchTerm, int count, int page = 0);
    }
}
