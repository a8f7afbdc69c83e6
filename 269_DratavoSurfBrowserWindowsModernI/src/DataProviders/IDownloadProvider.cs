/*
 * Declares download record storage: add, list, filter, page and delete entries. It also updates
 * state, interrupt reason, progress and chunking flags by id, and state by file location. Paging
 * takes a search term, a count and a zero-based page that defaults to 0. Most writes return an int
 * result.
 */
using Microsoft.Extensions.DependencyInjection;

using Dratavo.SurfBrowser.WindowsModern.Model;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.DataProviders
{
	internal interface IDownloadProvider
    {
		int AddDownload(DownloadModel bookmarkModel);

		int UpdateDownloadState(int id, string downloadState, string currentDownloadStatus);

		int UpdateDownloadState(string location, string downloadState, string currentDownloadStatus);

		ICollection<DownloadModel> GetAllDownloads();

		long DeleteDownloadedFile(int downloadItemId);

		ICollection<DownloadModel> GetFilteredDownloads(string urlSubstring);

		int UpdateInterruptedReason(int id, string downloadState, string interruptReason);

		int UpdateRemainingDownloadingState(int id, ulong currentFileSize, ulong currentDownloadPercent, double timeLeft, ulong totalFileSize);

        int UpdateIsDownloadChunk(int id, bool isDownloadChunked);

		Task<IList<DownloadModel>> GetPaginated(string searchTerm, int count, int page = 0);
    }
}
