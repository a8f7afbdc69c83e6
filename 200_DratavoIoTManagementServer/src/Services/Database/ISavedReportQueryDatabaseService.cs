/*
 * Declares persistence for saved report queries, their column lists and their links to devices,
 * groups and device types. Callers pass the ApplicationDbContext to every member. A report's
 * columns and target ids are written through separate add, update and delete-by-report-id methods,
 * apart from the query record itself. The read methods return those link sets either for every
 * query or for given query ids. The Fetch methods find reports that reference given stored
 * property ids, groups or devices.
 */
using Dratavo.IoT.Common;
using Dratavo.IoT.ManagementServer.DataStructures.Reports;
using Dratavo.IoT.ManagementServer.WebEntities.ReportEntities;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    public interface ISavedReportQueryDatabaseService
    {
        SavedReportQuery AddSavedReportQuery(ApplicationDbContext context, SavedReportQueryView addReportInfo);

        SavedReportQuery UpdateSavedReportQuery(ApplicationDbContext context, SavedReportQueryView updateReportInfo);

        void RemoveSavedReportQuery(ApplicationDbContext context, int savedReportId);

        void UpdateReportNameSavedReportQuery(ApplicationDbContext context, int savedReportId, string updatedName);

        /// <summary>
        /// Column entries are attached to an existing query by its id, and
        /// DeleteColumnInfoFromSavedReportQueryByReportId removes them by the same id.
        /// </summary>
        void AddColumnInfoToSavedReportQuery(ApplicationDbContext context, int savedReportQueryId, List<SavedReportQueryColumnView> savedReportQueryColumn);

        void DeleteColumnInfoFromSavedReportQueryByReportId(ApplicationDbContext context, int savedReportQueryId);

        Task<List<SavedReportQueryColumn>> GetColumnInfoAsync(ApplicationDbContext context, CancellationToken cancellationToken = default);

        Task<List<SavedReportQueryColumn>> GetColumnInfoBySavedReportQueryIdAsync(ApplicationDbContext context, IEnumerable<int> savedReportQueryId);

        /// <summary>
        /// This overload differs from the one above: it takes a report id and three id lists
        /// instead of a view object and returns nothing.
        /// </summary>
        void AddSavedReportQuery(ApplicationDbContext context, int reportId, List<int> deviceIds, List<int> groupIds, List<int> deviceTypeIds);

        void UpdateSavedReportQueryByReportId(ApplicationDbContext context, int reportId, List<int> updatedDeviceIds, List<int> updatedGroupIds, List<int> updatedDeviceTypeIds);

        void DeleteSavedReportQueryByReportId(ApplicationDbContext context, int reportId);
        /// <summary>
        /// Pages results using ItemsQuery and also takes a list of restricted ids. The cancellation
        /// token is optional here and on the other members that declare one.
        /// </summary>
        Task<PaginatedItems<SavedReportQuery>> GetReportQueriesAsync(ApplicationDbContext context, ItemsQuery itemsQuery, IReadOnlyList<int> restrictedIds, CancellationToken cancellationToken = default);
        Task<IReadOnlyList<SavedReportQuery>> GetAllReportQueriesAsync(ApplicationDbContext context, CancellationToken cancellationToken = default);
        /// <summary>
        /// The GetAll link methods read one kind of link each, for every saved query. The methods
        /// below read the same link kinds for the given query ids only.
        /// </summary>
        Task<IReadOnlyList<SavedReportQueryToDeviceIds>> GetAllReportQueryDeviceIdsAsync(ApplicationDbContext context, CancellationToken cancellationToken = default);
        Task<IReadOnlyList<SavedReportQueryToGroupIds>> GetAllReportQueryGroupIdsAsync(ApplicationDbContext context, CancellationToken cancellationToken = default);
        Task<IReadOnlyList<SavedReportQueryToDeviceTypeIds>> GetAllReportQueryDeviceTypeIdsAsync(ApplicationDbContext context, CancellationToken cancellationToken = default);
        Task<IReadOnlyList<SavedReportQueryToDeviceIds>> GetReportQueryDeviceIdsAsync(ApplicationDbContext context, IEnumerable<int> savedReportQueryIds);
        Task<IReadOnlyList<SavedReportQueryToGroupIds>> GetReportQueryGroupIdsAsync(ApplicationDbContext context, IEnumerable<int> savedReportQueryIds);
        Task<IReadOnlyList<SavedReportQueryToDeviceTypeIds>> GetReportQueryDeviceTypeIdsAsync(ApplicationDbContext context, IEnumerable<int> savedReportQueryIds);
        /// <summary>
        /// Because of params, callers can pass a single device id, several ids or an existing
        /// array. It returns a list of ints asynchronously.
        /// </summary>
        Task<List<int>> RemoveDeviceIdsFromSavedReportQuery(ApplicationDbContext context, params int[] deviceIdsToRemove);
        /// <summary>
        /// The three Fetch methods return a total count paired with an entry list. The optional
        /// nullable take argument is a limit.
        /// </summary>
        Task<(int TotalCount, List<SavedReportQuery> Entries)> FetchSavedReportListByStoredPropertyIdsAsync(ApplicationDbContext context, List<string> propertyIds, int? take = null);
        Task<(int TotalCount, List<SavedReportQuery> Entries)> FetchSavedReportListByGroupIdsAsync(ApplicationDbContext context, List<int> groupIds, int? take = null);
        Task<(int TotalCount, List<SavedReportQuery> Entries)> FetchSavedReportListByDeviceIdsAsync(ApplicationDbContext context, IList<int> deviceIds, int? take = null);

        Task<SavedReportQuery> GetByIdAsync(ApplicationDbContext context, int id, CancellationToken cancellationToken = default);
    }
}
