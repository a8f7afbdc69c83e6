/*
 * Declares browsing history storage: add, update and delete entries, look up today's entry or
 * check one for a URL on a date, and filter by URL substring into an observable collection. It
 * also clears history and pages results, with or without a search term, starting at page 0.
 */
using Microsoft.Extensions.DependencyInjection;

using Dratavo.SurfBrowser.WindowsModern.Model;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.DataProviders
{
    internal interface IHistoryProvider
    {
        long AddHistory(HistoryModel historyModel);

        HistoryModel GetTodayHistory(string url);

        long UpdateHistory(HistoryModel historyModel);

        long DeleteHistory(int id);

        bool IsHistoryExists(string url, DateTime date);

        System.Collections.ObjectModel.ObservableCollection<HistoryModel> GetFilteredHistory(string historyUrlSubstring, int maxResultCount);

        int ClearHistory();

        Task<IList<HistoryModel>> GetPaginated(int count, int page = 0);

        Task<IList<HistoryModel>> GetPaginated(string searchTerm, int count, int page = 0);
    }
}
