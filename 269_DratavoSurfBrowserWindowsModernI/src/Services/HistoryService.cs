/*
 * Records and queries browsing history through the history provider. AddHistory updates an
 * existing same-day entry for a URL, refreshing its timestamp and title, instead of adding another
 * row. The other methods validate their arguments and delegate to the provider. Day boundaries
 * come from GetDate and fall at midnight UTC, not at local midnight.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading.Tasks;

using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.Implementation.DataProviders;
using Dratavo.SurfBrowser.WindowsModern.Model;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Services
{
    internal sealed class HistoryService : IHistoryService
    {
        private readonly IHistoryProvider _databaseProvider;

        public HistoryService(IHistoryProvider historyDataProvider)
        {
            _databaseProvider = historyDataProvider ?? throw new ArgumentNullException(nameof(historyDataProvider));
        }

        /// <summary>
        /// Add a history item to our storage
        /// </summary>
        /// <exception cref="ArgumentException"></exception>
        public void AddHistory(string url, string title)
        {
            // The blank page is checked before the null check. It is never recorded, while a null
            // or empty url still throws.
            if (string.Equals(url, "about:blank"))
            {
                return;
            }

            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentException(nameof(url));
            }
            if (string.IsNullOrEmpty(title))
            {
                // A missing title falls back to the URL, so the stored title is never empty.
                title = url;
            }

            HistoryModel history = new HistoryModel
            {
                Title = title,
                Url = url,
                Timestamp = DateTime.UtcNow
            };

            // Existence is checked against today's UTC date. A visit at 23:50 UTC and another at
            // 00:10 UTC pass different dates here and so can produce two entries.
            if (_databaseProvider.IsHistoryExists(url, GetDate()))
            {
                // The existing row is fetched and updated in place, keeping its id. The history
                // object built above is used only when no entry exists yet.
                HistoryModel historyItem = _databaseProvider.GetTodayHistory(url);
                historyItem.Timestamp = DateTime.UtcNow;
                if (!historyItem.Title.Equals(title))
                {
                    historyItem.Title = title;
                }
                _databaseProvider.UpdateHistory(historyItem);
            }
            else
            {
                _databaseProvider.AddHistory(history);
            }
        }

        /// <summary>
        /// Delete HistoryItem from database
        /// </summary>
        /// <param name="id">Id is a unique row data is to be deleted from database</param>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        /// <returns>count of the deleted items</returns>
        public long DeleteHistory(int id)
        {
            if (id <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(id));
            }

            return _databaseProvider.DeleteHistory(id);
        }

        /// <summary>
        /// Get today's History matching to URL
        /// </summary>
        /// <exception cref="ArgumentException"></exception>
        /// <param name="url">Local Url</param>
        public HistoryModel GetTodayHistory(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentException(nameof(url));
            }
            return _databaseProvider.GetTodayHistory(url);
        }

        /// <summary>
        /// Get the History URL start with specific URL string and Limit the result count to the max
        /// </summary>
        public ObservableCollection<HistoryModel> GetFilteredHistory(string historyUrlSubstring, int maxResultCount)
        {
            // Only null is rejected, so an empty substring is accepted. A maxResultCount of zero
            // also passes through.
            if (historyUrlSubstring == null)
            {
                throw new ArgumentException(nameof(historyUrlSubstring));
            }
            if (maxResultCount < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(maxResultCount));
            }
            return _databaseProvider.GetFilteredHistory(historyUrlSubstring, maxResultCount); ;
        }

        /// <summary>
        /// Delete ALL history
        /// </summary>
        public void ClearHistory()
        {
            _databaseProvider.ClearHistory();
        }

        /// <summary>
        /// Unfiltered page of history. count must be positive and page defaults to 0.
        /// </summary>
        public async Task<IList<HistoryModel>> GetPaginated(int count, int page = 0)
        {
            if (count <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(count));
            }

            var paginatedResult = await _databaseProvider.GetPaginated(count, page);
            return paginatedResult;
        }

        /// <summary>
        /// Unlike the unfiltered overload, this one requires a search term that is not blank.
        /// </summary>
        public async Task<IList<HistoryModel>> GetPaginated(string searchTerm, int count, int page = 0)
        {
            if (string.IsNullOrWhiteSpace(searchTerm))
            {
                throw new ArgumentException(nameof(searchTerm));
            }
            if (count <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(count));
            }

            var paginatedResult = await _databaseProvider.GetPaginated(searchTerm, count, page);
            return paginatedResult;
        }

        /// <summary>
        /// The date part of the current UTC time, which is UTC midnight of today.
        /// </summary>
        private DateTime GetDate()
        {
            return DateTime.UtcNow.Date;
        }
    }
}
