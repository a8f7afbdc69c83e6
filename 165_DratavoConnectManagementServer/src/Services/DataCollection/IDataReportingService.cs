/*
 * Declares the contract for historical data reporting. It covers querying history and property
 * history, and saving, reading, updating and deleting report definitions. It also covers
 * scheduling reports, validating queries, and finding saved reports by stored property or group.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.Reports;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.ReportEntities;

namespace Dratavo.Connect.ManagementServer.Services.DataCollection;

public interface IDataReportingService
{
    /// <summary>
    /// Returns the page with a long count; getCount is the caller's flag for the count, and null
    /// skip or take leaves that bound unset.
    /// </summary>
    Task<(IList<HistoricalDataEntryView>, long count)> GetHistoricalDataAsync(ApplicationDbContext context, HistoricalDataQueryView queryView, bool getCount, int? skip, int? take, CancellationToken cancellationToken = default);

    void GetPropertyHistory(ApplicationDbContext context, PropertyHistoryView propertyHistoryView);

    /// <summary>
    /// sorted defaults to true, and includeSpecificProperties is a caller flag for what the built
    /// query carries.
    /// </summary>
    HistoricalDataQueryView GetQueryForSavedReport(ApplicationDbContext context, SavedReportQueryView savedReportQuery, bool includeSpecificProperties, bool sorted = true);

    SavedReportQueryView AddReportInfo(ApplicationDbContext context, SavedReportQueryView addReportInfo);

    void UpdateReportInfo(ApplicationDbContext context, SavedReportQueryView updatedReportInfo);

    /// <summary>
    /// Returns a ValueTask, which must be awaited only once and not stored for a second await.
    /// </summary>
    ValueTask DeleteReportAsync(ApplicationDbContext context, int savedReportId);

    Task<PaginatedItems<SavedReportQueryView>> GetSavedReportsAsync(ApplicationDbContext context, ReportItemsQuery itemsQuery, CancellationToken cancellationToken = default);

    Task<SavedReportQueryView> GetSavedReportByReportIdAsync(ApplicationDbContext context, int reportId, CancellationToken cancellationToken = default);

    void ScheduleReport(ApplicationDbContext context, int reportId, ReportScheduleView reportSchedule);

    void UpdateScheduledReport(ApplicationDbContext context, int reportId, ReportScheduleView updatedReportSchedule);

    /// <summary>
    /// Also a ValueTask, so the same single-await rule applies.
    /// </summary>
    ValueTask DeleteScheduledReportAsync(ApplicationDbContext context, int reportId);

    IEnumerable<ReportScheduleView> GetReportSchedules(ApplicationDbContext databaseContext);

    ReportScheduleView GetReportScheduleByReportId(ApplicationDbContext databaseContext, int reportId);

    void ValidateQueryView(HistoricalDataQueryView queryView);
    
    /// <summary>
    /// Filters by string property ids, while the group lookup filters by int group ids; both return
    /// a total count beside the list.
    /// </summary>
    Task<(int totalCount, List<SavedReportQueryView> items)> FetchSavedReportListByStoredPropertyIdsAsync(ApplicationDbContext databaseContext, List<string> propertyIds, int? take);
    
    Task<(int totalCount, List<SavedReportQuery> items)> FetchSavedReportListByGroupIdAsync(ApplicationDbContext context, List<int> groupIds, int? take);
}
