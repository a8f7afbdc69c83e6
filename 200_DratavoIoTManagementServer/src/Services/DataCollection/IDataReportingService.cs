using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.Reports;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.ReportEntities;

namespace Dratavo.IoT.ManagementServer.Services.DataCollection
{
    /// <summary>
    /// Defines the contract for a service that manages the creation, retrieval, deletion and update of various reports, as well as reports scheduling and other report functionalities.
    /// </summary>
    public interface IDataReportingService
    {
        /// <summary>
        /// Gets historical data based <paramref name="queryView" />.
        /// </summary>
        /// <param name="context">Instance of the ApplicationDbContext.</param>
        /// <param name="queryView">Instance of <see cref="HistoricalDataQueryView"/>. Contains the query to be executed.</param>
        /// <param name="getCount">Determine if needs to return how many records are on the database.</param>
        /// <param name="skip">Skip this amount of records on the result.</param>
        /// <param name="take">Return this amount of records.</param>
        /// <param name="cancellationToken">Cancellation Token</param>
        /// <returns>Task that represents the asynchronous operation. A tuple containing a list of <see cref="HistoricalDataEntryView" /> and the records count on the DB.</returns>
        Task<ValueTuple<IList<HistoricalDataEntryView>, long>> GetHistoricalDataAsync(
            ApplicationDbContext context,
            HistoricalDataQueryView queryView,
            bool getCount,
            int? skip,
            int? take, CancellationToken cancellationToken=default);


        /// <summary>
        /// Gets History of Single Device Property.
        /// Used for Data Reporting - Charting Property functionality.
        /// </summary>
        /// <param name="context">Instance of the ApplicationDbContext.</param>
        /// <param name="propertyHistoryView">Instance of <see cref="PropertyHistoryView"/>.</param>
        void GetPropertyHistory(ApplicationDbContext context, PropertyHistoryView propertyHistoryView);

        /// <summary>
        /// Gets the <see cref="HistoricalDataQueryView"/> for processing a saved report.
        /// </summary>
        /// <param name="context">Instance of the ApplicationDbContext.</param>
        /// <param name="savedReportQuery">Query details to be used to fetch the query view.</param>
        /// <param name="includeSpecificProperties">Indicates whether the query should include specific properties.</param>
        /// <returns>Instance of <see cref="HistoricalDataQueryView"/> containing validated query.</returns>
        HistoricalDataQueryView GetQueryForSavedReport(ApplicationDbContext context, SavedReportQueryView savedReportQuery, bool includeSpecificProperties);

        /// <summary>
        /// Adds new report based on the passed <paramref name="addReportInfo" />.
        /// </summary>
        /// <param name="context">Instance of the ApplicationDbContext.</param>
        /// <param name="addReportInfo">Instance of <see cref="SavedReportQueryView"/>. Contains the information of new report to be saved.</param>
        SavedReportQueryView AddReportInfo(ApplicationDbContext context, SavedReportQueryView addReportInfo);

        /// <summary>
        /// Updates an existing report with new information as provided in <paramref name="updatedReportInfo" />.
        /// </summary>
        /// <param name="context">Instance of the ApplicationDbContext.</param>
        /// <param name="updatedReportInfo">Instance of <see cref="SavedReportQueryView"/>. Contains the new information of the report to be saved.</param>
        void UpdateReportInfo(ApplicationDbContext context, SavedReportQueryView updatedReportInfo);

        /// <summary>
        /// Deletes an existing report based on the provided ID.
        /// </summary>
        /// <param name="context">Instance of the ApplicationDbContext.</param>
        /// <param name="savedReportId">ID of the saved report to be deleted.</param>
        ValueTask DeleteReportAsync(ApplicationDbContext context, int savedReportId);

        /// <summary>
        /// Fetches saved reports from the database based on the provided query.
        /// </summary>
        /// <param name="context">Instance of the ApplicationDbContext.</param>
        /// <param name="itemsQuery">Instance of <see cref="ReportItemsQuery"/>. This contains the query for fetching saved reports.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Task that represents the asynchronous operation. The task result is all the requested saved reports from the database.</returns>
        Task<PaginatedItems<SavedReportQueryView>> GetSavedReportsAsync(
            ApplicationDbContext context,
            ReportItemsQuery itemsQuery,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Fetches a saved report from the database using the provided report id.
        /// </summary>
        /// <param name="context">Instance of the ApplicationDbContext.</param>
        /// <param name="reportId">Report id for a saved report.</param>
        /// <param name="cancellationToken">Cancellation Token.</param>
        /// <returns>Task that represents the asynchronous operation. The task result returned is a SavedReportQueryView for a given report id.</returns>
        Task<SavedReportQueryView> GetSavedReportByReportIdAsync(
            ApplicationDbContext context,
            int reportId,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Schedules a saved report.
        /// </summary>
        /// <param name="context">Instance of the ApplicationDbContext.</param>
        /// <param name="reportId">ID of the saved report to be scheduled.</param>
        /// <param name="reportSchedule">Instance of <see cref="ReportScheduleView"/>. Contains schedule information for the saved report.</param>
        void ScheduleReport(ApplicationDbContext context, int reportId, ReportScheduleView reportSchedule);

        /// <summary>
        /// Updates the schedule of a saved report.
        /// </summary>
        /// <param name="context">Instance of the ApplicationDbContext.</param>
        /// <param name="reportId">ID of the saved report to be scheduled.</param>
        /// <param name="updatedReportSchedule">Instance of <see cref="ReportScheduleView"/>. Contains updated schedule information for the saved report.</param>
        void UpdateScheduledReport(ApplicationDbContext context, int reportId, ReportScheduleView updatedReportSchedule);

        /// <summary>
        /// Deletes the scheduled report based on the provided report ID.
        /// </summary>
        /// <param name="context">Instance of the ApplicationDbContext.</param>
        /// <param name="reportId">ID of the saved report to be scheduled.</param>
        ValueTask DeleteScheduledReportAsync(ApplicationDbContext context, int reportId);

        /// <summary>
        /// Fetch all the report schedules that exist in the database.
        /// </summary>
        /// <param name="databaseContext">Instance of the ApplicationDbContext.</param>
        /// <returns>Enumerable Report schedules stored in the database.</returns>
        IEnumerable<ReportScheduleView> GetReportSchedules(ApplicationDbContext databaseContext);

        /// <summary>
        /// Fetch Report Schedule based on provided reportId.
        /// </summary>
        /// <param name="databaseContext">Instance of the ApplicationDbContext.</param>
        /// <param name="reportId">ID of the saved report.</param>
        /// <returns>Report Schedule for the provided report id.</returns>
        ReportScheduleView GetReportScheduleByReportId(ApplicationDbContext databaseContext, int reportId);

        /// <summary>
        /// Validate <see cref="HistoricalDataQueryView" />.
        /// Throws if the validation criteria are not met.
        /// </summary>
        /// <param name="queryView">Instance of <see cref="HistoricalDataQueryView"/>. Contains the query to be executed.</param>
        void ValidateQueryView(HistoricalDataQueryView queryView);

        /// <summary>
        /// Gets the list of SavedReportQuery that includes DevicePropertyIds present in provided propertyIds list.
        /// </summary>
        /// <param name="databaseContext">Instance of the ApplicationDbContext.</param>
        /// <param name="propertyIds">List of propertyIds.</param>
        /// <param name="take">Return this amount of records.</param>
        /// <returns> A tuple containing totals property count and a list of <see cref="SavedReportQueryView"/> with saved reports.</returns>
        Task<(int, List<SavedReportQueryView>)> FetchSavedReportListByStoredPropertyIdsAsync(
        ApplicationDbContext databaseContext,List<string> propertyIds, int? take)
            ;


        /// <summary>
        /// Gets the list of SavedReportQuery that includes device group name present in provided deviceGroup list.
        /// </summary>
        /// <param name="context">Instance of the ApplicationDbContext.</param>
        /// <param name="groupId">List of Device Group IDs.</param>
        /// <param name="take">Return this amount of records.</param>
        /// <returns> A tuple containing totals group count and a list of <see cref="SavedReportQuery"/> with saved reports.</returns>
        Task<(int, List<SavedReportQuery>)> FetchSavedReportListByGroupIdAsync(
            ApplicationDbContext context,List<int> groupId, int? take);
    }
}
