/*
 * Declares storage for saved report queries: their names, their column info and their link rows to
 * device ids, group ids and device type ids. Queries are written either from view objects or from
 * a report id with id lists. The link rows can be read for all queries or for chosen query ids.
 * Some members offer paged or take-limited listings, and several async reads accept a
 * CancellationToken.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.Reports;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities.ReportEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database;

public interface ISavedReportQueryDatabaseService
{
    /// <summary>
    /// The view-based add and update return the entity. The report-id overload below returns
    /// nothing.
    /// </summary>
    SavedReportQuery AddSavedReportQuery(ApplicationDbContext context, SavedReportQueryView addReportInfo);
    SavedReportQuery UpdateSavedReportQuery(ApplicationDbContext context, SavedReportQueryView updateReportInfo);
    void RemoveSavedReportQuery(ApplicationDbContext context, int savedReportId);
    void UpdateReportNameSavedReportQuery(ApplicationDbContext context, int savedReportId, string updatedName);
    /// <summary>
    /// Column info is keyed by the saved query id, unlike the report-id based methods further down.
    /// </summary>
    void AddColumnInfoToSavedReportQuery(ApplicationDbContext context, int savedReportQueryId, List<SavedReportQueryColumnView> savedReportQueryColumn);
    void DeleteColumnInfoFromSavedReportQueryByReportId(ApplicationDbContext context, int savedReportQueryId);
    Task<List<SavedReportQueryColumn>> GetColumnInfoAsync(ApplicationDbContext context, CancellationToken cancellationToken = default);
    Task<List<SavedReportQueryColumn>> GetColumnInfoBySavedReportQueryIdAsync(ApplicationDbContext context, IEnumerable<int> savedReportQueryId);
    /// <summary>
    /// Stores a query for a report id with three separate id lists: devices, groups and device
    /// types.
    /// </summary>
    void AddSavedReportQuery(ApplicationDbContext context, int reportId, List<int> deviceIds, List<int> groupIds, List<int> deviceTypeIds);
    /// <summary>
    /// Takes replacement device, group and device type id lists for the query of one report id.
    /// </summary>
    void UpdateSavedReportQueryByReportId(ApplicationDbContext context, int reportId, List<int> updatedDeviceIds, List<int> updatedGroupIds, List<int> updatedDeviceTypeIds);
    void DeleteSavedReportQueryByReportId(ApplicationDbContext context, int reportId);
    /// <summary>
    /// Pages through queries with an ItemsQuery and also takes a read-only list of restricted ids.
    /// </summary>
    Task<PaginatedItems<SavedReportQuery>> GetReportQueriesAsync(ApplicationDbContext context, ItemsQuery itemsQuery, IReadOnlyList<int> restrictedIds, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<SavedReportQuery>> GetAllReportQueriesAsync(ApplicationDbContext context, CancellationToken cancellationToken = default);
    /// <summary>
    /// These three return every link row of each kind. The overloads after them narrow the rows to
    /// the given query ids.
    /// </summary>
    Task<IReadOnlyList<SavedReportQueryToDeviceIds>> GetAllReportQueryDeviceIdsAsync(ApplicationDbContext context, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<SavedReportQueryToGroupIds>> GetAllReportQueryGroupIdsAsync(ApplicationDbContext context, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<SavedReportQueryToDeviceTypeIds>> GetAllReportQueryDeviceTypeIdsAsync(ApplicationDbContext context, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<SavedReportQueryToDeviceIds>> GetReportQueryDeviceIdsAsync(ApplicationDbContext context, IEnumerable<int> savedReportQueryIds);
    Task<IReadOnlyList<SavedReportQueryToGroupIds>> GetReportQueryGroupIdsAsync(ApplicationDbContext context, IEnumerable<int> savedReportQueryIds);
    Task<IReadOnlyList<SavedReportQueryToDeviceTypeIds>> GetReportQueryDeviceTypeIdsAsync(ApplicationDbContext context, IEnumerable<int> savedReportQueryIds);
    /// <summary>
    /// Takes the device ids as a params array, so a caller can pass them one by one, and returns a
    /// List of ints.
    /// </summary>
    Task<List<int>> RemoveDeviceIdsFromSavedReportQuery(ApplicationDbContext context, params int[] deviceIdsToRemove);
    /// <summary>
    /// take is optional. The total count comes back beside the list, so a caller still sees how
    /// many matched when take shortens it.
    /// </summary>
    Task<(int TotalCount, List<SavedReportQuery> Reports)> FetchSavedReportListByStoredPropertyIdsAsync(ApplicationDbContext context, List<string> propertyIds, int? take = null);
    Task<(int TotalCount, List<SavedReportQuery> Reports)> FetchSavedReportListByGroupIdsAsync(ApplicationDbContext context, List<int> groupIds, int? take = null);
    Task<(int TotalCount, List<SavedReportQuery> Reports)> FetchSavedReportListByDeviceIdsAsync(ApplicationDbContext context, IList<int> deviceIds, int? take = null);
    /// <summary>
    /// Fetches one saved query by id and supports cancellation.
    /// </summary>
    Task<SavedReportQuery> GetByIdAsync(ApplicationDbContext context, int id, CancellationToken cancellationToken = default);
}
