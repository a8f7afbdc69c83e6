using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Dratavo.SurfBrowser.WindowsModern.Model;

namespace Dratavo.SurfBrowser.WindowsModern.Abstractions
{
    /// <summary>
    /// Browsing history of the current user.
    /// </summary>
    public interface IHistoryService
    {
        void AddHistory(string url, string title);

        long DeleteHistory(int id);

        /// <summary>
        /// Only an entry from today matches, not older visits to the same url.
        /// </summary>
        HistoryModel GetTodayHistory(string url);

        /// <summary>
        /// maxResultCount caps how many entries come back.
        /// </summary>
        ObservableCollection<HistoryModel> GetFilteredHistory(string historyUrlSubstring, int maxResultCount);

        void ClearHistory();

        /// <summary>
        /// page counts from 0 and count is the page size; the next overload also filters by
        /// searchTerm.
        /// </summary>
        Task<IList<HistoryModel>> GetPaginated(int count, int page = 0);

        Task<IList<HistoryModel>> GetPaginated(string searchTerm, int count, int page = 0);
    }
}
