/*
 * Serves device-data reporting: it answers historical and current-state data queries, stores saved
 * report definitions with their column and device, group or device-type links, and manages email
 * or Slack report schedules. Historical queries are validated, then groups are expanded into
 * approved, non-deleted device IDs and device types into non-abstract derived types before the
 * historical-state database service runs them. Saving and updating a report both pass
 * AddAndUpdateReportInfoCheck, which also checks access, before the query row, its links and its
 * columns are written and audited. Schedule writes check input and delivery settings before the
 * schedule store and job scheduler are touched.
 */
using System.Reflection;
using Serilog;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.DataStructures.HistoricalData;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.Reports;
using Dratavo.Connect.ManagementServer.DataStructures.ScheduleEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Database.Helpers;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.ReportEntities;
using Dratavo.Connect.ProtocolDefinitions.Models;
using Dratavo.Connect.ProtocolDefinitions.Models.State;
using Dratavo.Connect.SemanticEngine.Parser;
using TimeZoneConverter;
using UnauthorizedAccessException = Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions.UnauthorizedAccessException;
using Array = System.Array;

namespace Dratavo.Connect.ManagementServer.Services.DataCollection;

public class DataReportingService : IDataReportingService
{
    /// <summary>
    /// Logger tagged with this class as its source context, found through reflection on the
    /// declaring type of the method running the static initializer.
    /// </summary>
    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()?.DeclaringType!);

    /// <summary>
    /// Stores each injected service in a private property; nothing is queried until a public method
    /// runs.
    /// </summary>
    public DataReportingService(IDevicesDatabaseService devicesDatabaseService,
        IDeviceStateProcessingService deviceStateService,
        ISavedReportQueryDatabaseService savedReportQueryDatabaseService,
        IHistoricalStateDatabaseService historicalStateDatabaseService,
        IReportScheduleDatabaseService reportScheduleDatabaseService,
        IReportJobsSchedulerService reportJobsSchedulerService, ISettingsDatabaseService settingsDatabaseService,
        IDeviceTypesInMemoryService deviceTypesInMemoryService, IDevicesService devicesService, IUserRolesFilteringHelper userRolesFilteringHelper,
        IAuditLoggingService auditLoggingService, ICacheManagerDeviceGroup cacheManagerDeviceGroup,
        ICacheManagerDevice cacheManagerDevice, IDataReportingAccessControl dataReportingAccessControl,
        IAuxiliaryPropertiesHelperService auxiliaryPropertiesHelperService)
    {
        DevicesDatabaseService = devicesDatabaseService;
        SavedReportQueryDatabaseService = savedReportQueryDatabaseService;
        DeviceStateService = deviceStateService;
        HistoricalStateDatabaseService = historicalStateDatabaseService;
        ReportScheduleDatabaseService = reportScheduleDatabaseService;
        ReportJobsSchedulerService = reportJobsSchedulerService;
        SettingsDatabaseService = settingsDatabaseService;
        DeviceTypesInMemoryService = deviceTypesInMemoryService;
        DevicesService = devicesService;
        UserRolesFilteringHelper = userRolesFilteringHelper;
        AuditLoggingService = auditLoggingService;
        CacheManagerDeviceGroup = cacheManagerDeviceGroup;
        CacheManagerDevice = cacheManagerDevice;
        DataReportingAccessControl = dataReportingAccessControl;
        AuxiliaryPropertiesHelperService = auxiliaryPropertiesHelperService;
    }

    private IUserRolesFilteringHelper UserRolesFilteringHelper { get; }
    private ISavedReportQueryDatabaseService SavedReportQueryDatabaseService { get; }
    private IDeviceStateProcessingService DeviceStateService { get; }
    private IDevicesDatabaseService DevicesDatabaseService { get; }
    private IHistoricalStateDatabaseService HistoricalStateDatabaseService { get; }
    private IReportScheduleDatabaseService ReportScheduleDatabaseService { get; }

    private IReportJobsSchedulerService ReportJobsSchedulerService { get; }

    private ISettingsDatabaseService SettingsDatabaseService { get; }
    private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; set; }
    private IDevicesService DevicesService { get; set; }

    private IAuditLoggingService AuditLoggingService { get; set; }
    private ICacheManagerDeviceGroup CacheManagerDeviceGroup { get; }
    private ICacheManagerDevice CacheManagerDevice { get; }

    private IDataReportingAccessControl DataReportingAccessControl { get; }

    private IAuxiliaryPropertiesHelperService AuxiliaryPropertiesHelperService { get; }

    /// <summary>
    /// Returns a page of report rows and a count. On the current-state path the count always comes
    /// from GetStateOfDevicesAsync; on the historical path the getCount flag is passed to the
    /// database service, which fills the count.
    /// </summary>
    public async Task<(IList<HistoricalDataEntryView>, long count)> GetHistoricalDataAsync(
        ApplicationDbContext context, HistoricalDataQueryView queryView, bool getCount, int? skip, int? take,
        CancellationToken cancellationToken = default)
    {
        // Missing paging values default to skip 0 and take MSParameterInfo.ReportRowLimit.
        // Explicit values are checked next, so take 0 or skip -1 throws rather than being clamped.
        skip ??= 0;
        take ??= MSParameterInfo.ReportRowLimit;
        if (take < 1)
        {
            throw new InvalidArgumentException(ErrorCode.InvalidTakeParameter, nameof(take));
        }

        if (skip < 0)
        {
            throw new InvalidArgumentException(ErrorCode.InvalidSkipParameter, nameof(skip));
        }

        // ValidateQueryView also throws when queryView itself is null, so past this line queryView
        // is non-null, which the null-forgiving operator below relies on.
        ValidateQueryView(queryView);

        // Current-state reports skip the group and device-type expansion and the group-name step
        // below; the query goes to the devices database unchanged.
        if (queryView?.IsItForCurrentStateReport() == true)
        {
            var (currentDataModels, itemsCount) = await DevicesDatabaseService.GetStateOfDevicesAsync(context,
                queryView, skip, take, cancellationToken);

            // ConvertDBModelToDataView yields lazily; ToList runs it once here so the list is
            // fully built before the tuple is returned.
            return (ConvertDBModelToDataView(currentDataModels, queryView.IncludedNoIndexPropertyIds).ToList(), itemsCount);
        }

        // Replaces the query with one in which groups become device IDs and device types become
        // their non-abstract derived types; GroupIds is not carried over.
        queryView = ExpandQueryWithSubGroupsAndSubTypes(context, queryView!);

        // Null means neither devices nor device types remain after expansion, e.g. a group query
        // whose groups hold no approved, non-deleted devices this user may see. The result is then
        // an empty list with count 0 instead of a query with no device criteria.
        if (queryView == null)
        {
            return ([], 0);
        }

        var historicalEntries = HistoricalStateDatabaseService
            .GetHistoricalDataEntries(context, queryView, skip.Value, take.Value, getCount, out long count);

        // Users without PermissionTypes.DeviceActionNormal get each row annotated with a synthetic
        // group_name property listing the device's groups.
        if (!UserRolesFilteringHelper.CheckPermission(PermissionTypes.DeviceActionNormal))
        {
            // Device IDs may repeat across rows; they are passed as collected, and the lookup
            // returns a map keyed by device ID.
            var deviceIds = historicalEntries.Select(d => d.DeviceId).ToList();
            if (deviceIds.Count > 0)
            {
                var deviceGroupMap =
                    await DevicesDatabaseService.GetDeviceGroupNamesAsync(context, deviceIds, cancellationToken);

                foreach (var entry in historicalEntries)
                {
                    // Properties may be null on an entry, so an empty list is created before the
                    // synthetic property is added.
                    entry.Properties ??= new List<PropertyLiteView>();
                    // Group names are joined with comma and space, so groups "North" and "Lab"
                    // become "North, Lab"; a device missing from the map gets an empty string.
                    var groupName = deviceGroupMap.TryGetValue(entry.DeviceId, out var names)
                        ? string.Join(", ", names)
                        : string.Empty;

                    var plv = new PropertyLiteView("synthetic#group_name", groupName);
                    // An existing synthetic#group_name entry is overwritten in place, so this step
                    // adds no second copy to a row that already has one.
                    var idx = entry.Properties
                        .FindIndex(e => e.ProfilePropertyId == "synthetic#group_name");

                    if (idx >= 0)
                        entry.Properties[idx] = plv;
                    else
                        entry.Properties.Add(plv);
                }
            }
        }

        return (historicalEntries, count);
    }

    /// <summary>
    /// Fills propertyHistoryView.Data in place with bucketed history and puts the property's
    /// current value first; nothing is returned.
    /// </summary>
    public void GetPropertyHistory(ApplicationDbContext context, PropertyHistoryView propertyHistoryView)
    {
        // A bucket count of zero or less leaves Data untouched.
        if (propertyHistoryView.NumBuckets <= 0)
        {
            return;
        }

        // One timestamp serves both as the reference end time for the history query and as the
        // timestamp of the current-value item, so the two line up exactly.
        var minTime = DateTimeOffset.UtcNow;

        // For the properties history query, the Time Range defines the end timestamp (now) instead of the start timestamp
        propertyHistoryView.NumBuckets--;
        // The count is lowered by one for the query because the current-state item below fills one
        // bucket; e.g. NumBuckets 10 asks the history service for 9 buckets, and the current value
        // makes the tenth.
        HistoricalStateDatabaseService.GetPropertyHistory(propertyHistoryView, minTime);
        // Restores the caller's bucket count after the query.
        propertyHistoryView.NumBuckets++;

        // Adding current device state to the beginning of the history data
        StateLite deviceState = DevicesService.GetDeviceState(context, propertyHistoryView.DeviceId);

        // The current value is stamped with minTime, the same instant passed to the history query.
        var timeSeriesDataItem = new DataItem { timestamp = minTime };

        // A property absent from the device state yields an empty-string value, so the leading
        // item is present even when the device never reported that property.
        if (deviceState.Properties.TryGetValue(propertyHistoryView.PropertyName, out var stateValue))
        {
            timeSeriesDataItem.value = stateValue;
        }
        else
        {
            timeSeriesDataItem.value = "";
        }

        // Inserted at index 0 so the current value precedes the history rows.
        propertyHistoryView.Data.Insert(0, timeSeriesDataItem);
    }

    /// <summary>
    /// Builds a historical query from a saved report definition. AddAndUpdateReportInfoCheck runs
    /// first, so the definition must pass the same name, single-criterion, device-type and
    /// permission checks as when saving, and its DeviceTypeIds list is deduplicated in place on the
    /// passed object.
    /// </summary>
    public HistoricalDataQueryView GetQueryForSavedReport(ApplicationDbContext context, SavedReportQueryView savedReportQuery, bool includeSpecificProperties, bool sorted = true)
    {
        AddAndUpdateReportInfoCheck(context, savedReportQuery);

        // The lists are assigned by reference from the saved report, not copied.
        var historicalDataQueryView = new HistoricalDataQueryView()
        {
            DeviceIds = savedReportQuery.DeviceIds,
            DeviceTypeIds = savedReportQuery.DeviceTypeIds,
            ExcludedNoIndexPropertyIds = savedReportQuery.ExcludedNoIndexPropertyIds,
            IncludedNoIndexPropertyIds = savedReportQuery.IncludedNoIndexPropertyIds,
            GroupIds = savedReportQuery.GroupIds,
            OptionalFilterQuery = new OptionalFilterQueryView(),
            SortByField = new List<OptionalSortQueryView>(),
        };

        // The saved start and end periods become the filter's time range.
        historicalDataQueryView.OptionalFilterQuery.StartTime = savedReportQuery.StartTimePeriod;
        historicalDataQueryView.OptionalFilterQuery.EndTime = savedReportQuery.EndTimePeriod;

        // Unsorted queries keep the rows in retrieval order.
        if (!sorted)
        {
            return historicalDataQueryView;
        }

        // SortProperty holds comma-separated property IDs; "temperature,humidity" yields two sort
        // entries in that order, both using the single direction from IsSortAscending.
        var sortPropertyString = savedReportQuery.SortProperty;

        foreach (var propStr in sortPropertyString.Split(','))
        {
            historicalDataQueryView.SortByField.Add(new OptionalSortQueryView
            {
                PropertyId = propStr,
                IsSortAscending = savedReportQuery.IsSortAscending(),
            });
        }

        return historicalDataQueryView;
    }

    /// <summary>
    /// Saves a new report definition. The saved-query row is written first because its generated Id
    /// is needed as the key for the column rows and for the device, group and device-type link
    /// rows.
    /// </summary>
    public SavedReportQueryView AddReportInfo(ApplicationDbContext context, SavedReportQueryView addReportInfo)
    {
        AddAndUpdateReportInfoCheck(context, addReportInfo);

        var savedReportQuery = SavedReportQueryDatabaseService.AddSavedReportQuery(context, addReportInfo);

        SavedReportQueryDatabaseService.AddColumnInfoToSavedReportQuery(context,
            savedReportQuery.Id, addReportInfo.DisplayedColumnInfos);

        // This overload takes the new Id and writes the link rows for the selected devices, groups
        // or device types.
        SavedReportQueryDatabaseService.AddSavedReportQuery(context,
            savedReportQuery.Id, addReportInfo.DeviceIds, addReportInfo.GroupIds, addReportInfo.DeviceTypeIds);

        // Audited after every row is written, so an exception from an earlier write leaves no
        // audit entry.
        AuditLoggingService.ReportCreated(savedReportQuery.Id, savedReportQuery);

        // The returned view combines the stored row with the caller's lists rather than rereading
        // the links.
        return new SavedReportQueryView(savedReportQuery, addReportInfo.DeviceIds,
            addReportInfo.GroupIds, addReportInfo.DeviceTypeIds, addReportInfo.DisplayedColumnInfos);
    }

    /// <summary>
    /// Replaces a saved report's definition, its column list and its links, and audits the old and
    /// new versions.
    /// </summary>
    public void UpdateReportInfo(ApplicationDbContext context, SavedReportQueryView updatedReportInfo)
    {
        if (updatedReportInfo == null)
        {
            throw new InvalidArgumentException(ErrorCode.ReportsNullUpdatedReportInfo, "Null action");
        }

        // The existing row is read before validation and update so it can be passed to the audit
        // log as the prior state.
        var oldSavedQueryupdate = context.SavedReportQuerys.Find(updatedReportInfo.ReportId);

        if (oldSavedQueryupdate == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundReport, updatedReportInfo.ReportId,
                $"Invalid report id '{updatedReportInfo.ReportId}'");
        }

        // Validation runs only after the report is known to exist, so an unknown ID yields a
        // not-found error even for invalid input.
        AddAndUpdateReportInfoCheck(context, updatedReportInfo);

        var updatedSavedReportQuery =
            SavedReportQueryDatabaseService.UpdateSavedReportQuery(context, updatedReportInfo);

        // Columns are replaced wholesale: existing column rows for the report are deleted and the
        // submitted list is inserted, so omitted columns disappear.
        SavedReportQueryDatabaseService.DeleteColumnInfoFromSavedReportQueryByReportId(context,
            updatedReportInfo.ReportId);

        SavedReportQueryDatabaseService.AddColumnInfoToSavedReportQuery(context,
            updatedReportInfo.ReportId, updatedReportInfo.DisplayedColumnInfos);

        SavedReportQueryDatabaseService.UpdateSavedReportQueryByReportId(context,
            updatedReportInfo.ReportId, updatedReportInfo.DeviceIds,
            updatedReportInfo.GroupIds, updatedReportInfo.DeviceTypeIds);

        AuditLoggingService.ReportUpdated(updatedReportInfo.ReportId, updatedSavedReportQuery, oldSavedQueryupdate);
    }

    /// <summary>
    /// Removes a saved report with its links, its columns and any schedules attached to it.
    /// </summary>
    public async ValueTask DeleteReportAsync(ApplicationDbContext context, int savedReportId)
    {
        var savedReportQuery = context.SavedReportQuerys.Find(savedReportId);

        if (savedReportQuery == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundReport, savedReportId,
                $"Invalid report id '{savedReportId}'");
        }

        // Link rows and column rows are removed before the report row itself.
        SavedReportQueryDatabaseService.DeleteSavedReportQueryByReportId(context,
            savedReportId);

        SavedReportQueryDatabaseService.DeleteColumnInfoFromSavedReportQueryByReportId(context,
            savedReportId);

        SavedReportQueryDatabaseService.RemoveSavedReportQuery(context, savedReportId);

        AuditLoggingService.ReportDeleted(savedReportId, savedReportQuery);

        //delete report schedule if associated with this report
        List<ReportSchedule> allReportScheduleForAssociatedReport = ReportScheduleDatabaseService
            .GetAllReportSchedules(context).Where(schedule => schedule.ReportId == savedReportId)
            .ToList();

        // For each schedule of this report, the scheduled job is removed before the schedule row,
        // awaiting each deletion in turn.
        foreach (var reportSchedule in allReportScheduleForAssociatedReport)
        {
            await ReportJobsSchedulerService.DeleteScheduledJobAsync(reportSchedule);
            ReportScheduleDatabaseService.DeleteReportSchedule(context, reportSchedule.ReportId);
        }
    }

    /// <summary>
    /// Returns a page of saved reports the current user may see. Fully restricted reports are
    /// excluded by the database query; partially restricted ones are returned with ReadOnly set.
    /// </summary>
    public async Task<PaginatedItems<SavedReportQueryView>> GetSavedReportsAsync(ApplicationDbContext context,
        ReportItemsQuery? itemsQuery, CancellationToken cancellationToken = default)
    {
        var restrictedIds =
            await DataReportingAccessControl.GetRestrictedSavedReportQueryIdsAsync(context, cancellationToken);

        var reportQueries =
            await SavedReportQueryDatabaseService.GetReportQueriesAsync(context, itemsQuery,
                restrictedIds.FullyRestrictedIds.ToList(), cancellationToken);

        var columnInfo = await SavedReportQueryDatabaseService.GetColumnInfoAsync(context, cancellationToken);

        // Cancellation is checked here, after the report and column reads and before the link
        // lookups.
        cancellationToken.ThrowIfCancellationRequested();

        // Link rows are fetched only for the reports on this page.
        var reportQueryIds = reportQueries.Items.Select(x => x.Id).ToList();

        var reportQueryDeviceIds =
            await SavedReportQueryDatabaseService.GetReportQueryDeviceIdsAsync(context, reportQueryIds);

        var reportQueryGroupIds =
            await SavedReportQueryDatabaseService.GetReportQueryGroupIdsAsync(context, reportQueryIds);

        var reportQueryDeviceTypeIds =
            await SavedReportQueryDatabaseService.GetReportQueryDeviceTypeIdsAsync(context, reportQueryIds);

        // Reports with no device, group or device-type links are dropped while building views, so
        // Items can be shorter than the page while TotalCount still comes from the database query.
        var queryViews = BuildSavedReportQueryView(reportQueries.Items, restrictedIds.PartiallyRestrictedIds, columnInfo, reportQueryDeviceIds,
            reportQueryGroupIds, reportQueryDeviceTypeIds);

        return new PaginatedItems<SavedReportQueryView>
        {
            Items = queryViews.ToList(),
            TotalCount = reportQueries.TotalCount
        };
    }

    /// <summary>
    /// Loads one saved report with its links and columns, refusing it if any linked device, group
    /// or device type fails the permission check.
    /// </summary>
    public async Task<SavedReportQueryView> GetSavedReportByReportIdAsync(ApplicationDbContext context, int reportId,
        CancellationToken cancellationToken = default)
    {
        var target = await SavedReportQueryDatabaseService.GetByIdAsync(context, reportId, cancellationToken);

        if (target == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundReport, reportId);
        }

        // The single ID is wrapped in a list so the batch lookups used for pages can be reused.
        var packedAsList = new List<int> {target.Id};

        var deviceIdList = await SavedReportQueryDatabaseService
            .GetReportQueryDeviceIdsAsync(context, packedAsList);

        var deviceIds = deviceIdList.Select(x => x.DeviceId).ToList();

        var groupIdList = await SavedReportQueryDatabaseService
            .GetReportQueryGroupIdsAsync(context, packedAsList);

        var groupIds = groupIdList.Select(x => x.GroupId).ToList();

        var deviceTypeIdList = await SavedReportQueryDatabaseService
            .GetReportQueryDeviceTypeIdsAsync(context, packedAsList);

        var deviceTypesIds = deviceTypeIdList.Select(x => x.DeviceTypeId).ToList();

        // The check covers all three lists together; one disallowed item rejects the whole report.
        if (!DataReportingAccessControl.CheckReportPermissions(context, deviceIds, groupIds, deviceTypesIds))
        {
            throw new UnauthorizedAccessException(ErrorCode.ReportQueryArrayItemNotAllowed,
                $"Some of the query items are not allowed");
        }

        var columns = await SavedReportQueryDatabaseService.GetColumnInfoBySavedReportQueryIdAsync(context, packedAsList);
        return Map(target, columns, deviceIds, groupIds, deviceTypesIds);
    }

    /// <summary>
    /// Wraps every stored schedule in a view, with no filtering by report or user.
    /// </summary>
    public IEnumerable<ReportScheduleView> GetReportSchedules(ApplicationDbContext databaseContext)
    {
        var reportSchedules = new List<ReportScheduleView>();
        foreach (ReportSchedule reportSchedule in ReportScheduleDatabaseService.GetAllReportSchedules(databaseContext))
        {
            reportSchedules.Add(new ReportScheduleView(reportSchedule));
        }

        return reportSchedules;
    }

    /// <summary>
    /// Throws not-found when the report has no schedule.
    /// </summary>
    public ReportScheduleView GetReportScheduleByReportId(ApplicationDbContext databaseContext, int reportId)
    {
        ReportSchedule? reportSchedule =
            ReportScheduleDatabaseService.GetReportScheduleByReportId(databaseContext, reportId);

        if (reportSchedule == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundReportSchedule,
                $"Could not find report schedule with report Id {reportId}.");
        }

        return new ReportScheduleView(reportSchedule);
    }

    /// <summary>
    /// Creates the schedule for a report. Checks run in order: report exists, schedule fields
    /// valid, email settings if recipients exist, Slack settings if a channel is set, at least one
    /// attachment, no schedule yet for the report, then a valid time zone; only then is the row
    /// added, the job started and the creation audited.
    /// </summary>
    public void ScheduleReport(ApplicationDbContext context, int reportId,
        ReportScheduleView inputReportSchedule)
    {
        var parentReportQuery =
            context.SavedReportQuerys.Find(reportId);

        if (parentReportQuery == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundReport, reportId,
                $"Invalid report id '{reportId}', can't schedule a non-existent report.");
        }

        // Also rejects a null schedule, before any of its fields is read below.
        ValidateReportScheduleInput(inputReportSchedule);

        if (!inputReportSchedule.EmailRecipients.IsNullOrEmpty())
        {
            ValidateEmailServerConfiguration(context);
        }

        if (inputReportSchedule.SlackChannel != null)
        {
            ValidateSlackConfiguration(context);
        }

        // At least one of CSV or PDF export must be chosen.
        if (!inputReportSchedule.ExportCsv && !inputReportSchedule.ExportPdf)
        {
            throw new InvalidArgumentException(ErrorCode.ReportScheduleNoAttachments,
                "Can't schedule a report with no attachments.");
        }

        // Each report can hold only one schedule; a second one is refused rather than replacing
        // the first.
        var reportSchedule = ReportScheduleDatabaseService.GetReportScheduleByReportId(context, reportId);

        if (reportSchedule != null)
        {
            throw new InvalidArgumentException(ErrorCode.ReportScheduleReportIdExists,
                $"Report schedule with report Id {reportId} exists.");
        }

        if (inputReportSchedule.TimeZoneId == null)
        {
            Log.Error("Null timezone identifier specified: {TimeZoneId}", inputReportSchedule.TimeZoneId);
            throw new InvalidArgumentException(ErrorCode.ReportScheduleNullTimeZone, "TimeZoneId", "Null timezone identifier specified");
        }

        try
        {
            // Used only to validate: TZConvert.IanaToWindows throws InvalidTimeZoneException for a
            // name it doesn't know, so TimeZoneId has to be an IANA name such as "Europe/Berlin".
            TZConvert.IanaToWindows(inputReportSchedule.TimeZoneId);
        }
        catch (InvalidTimeZoneException ex)
        {
            Log.Error(ex, "Invalid timezone identifier specified: {TimeZoneId}", inputReportSchedule.TimeZoneId);
            throw new InvalidArgumentException(ErrorCode.ReportScheduleInvalidTimeZoneId, "TimeZoneId",
                "No timezone found with that identifier");
        }

        // The returned entity is passed to the job scheduler and its Id to the audit log.
        reportSchedule = ReportScheduleDatabaseService.AddReportSchedule(context, reportId,
            inputReportSchedule.StartDate, inputReportSchedule.ReportScheduleOccurence,
            inputReportSchedule.OccurenceFrequency, inputReportSchedule.RelativeDay,
            inputReportSchedule.EmailRecipients, inputReportSchedule.EmailSubject,
            inputReportSchedule.EmailBody, inputReportSchedule.DayOfWeek, inputReportSchedule.DayOfMonth,
            inputReportSchedule.ExportCsv, inputReportSchedule.ExportPdf, inputReportSchedule.TimeZoneId,
            inputReportSchedule.SlackChannel, inputReportSchedule.SlackMessage);

        ReportJobsSchedulerService.StartScheduleJobAsync(reportSchedule);

        AuditLoggingService.ReportScheduleCreated(reportSchedule.Id, reportSchedule, parentReportQuery.Name);
    }

    /// <summary>
    /// Replaces an existing schedule. Runs the same field, delivery-setting, attachment and
    /// time-zone checks as ScheduleReport, but before confirming that the report and its schedule
    /// exist, so invalid input on an unknown report reports the input error first.
    /// </summary>
    public void UpdateScheduledReport(ApplicationDbContext context, int reportId,
        ReportScheduleView updatedReportScheduleView)
    {
        if (updatedReportScheduleView == null)
        {
            throw new InvalidArgumentException(ErrorCode.NullInput, "Null input report schedule.");
        }

        ValidateReportScheduleInput(updatedReportScheduleView);

        if (!updatedReportScheduleView.EmailRecipients.IsNullOrEmpty())
        {
            ValidateEmailServerConfiguration(context);
        }

        if (updatedReportScheduleView.SlackChannel != null)
        {
            ValidateSlackConfiguration(context);
        }

        if (!updatedReportScheduleView.ExportCsv && !updatedReportScheduleView.ExportPdf)
        {
            throw new InvalidArgumentException(ErrorCode.ReportScheduleNoAttachments,
                "Can't schedule a report with no attachments.");
        }

        if (updatedReportScheduleView.TimeZoneId == null)
        {
            Log.Error("Null timezone identifier specified: {TimeZoneId}", updatedReportScheduleView.TimeZoneId);
            throw new InvalidArgumentException(ErrorCode.ReportScheduleNullTimeZone, "TimeZoneId", "Null timezone identifier specified");
        }

        try
        {
            TZConvert.IanaToWindows(updatedReportScheduleView.TimeZoneId);
        }
        catch (InvalidTimeZoneException ex)
        {
            Log.Error(ex, "Invalid timezone identifier specified: {TimeZoneId}", updatedReportScheduleView.TimeZoneId);
            throw new InvalidArgumentException(ErrorCode.ReportScheduleInvalidTimeZoneId, "TimeZoneId",
                "No timezone found with that identifier");
        }


        var parentReportQuery =
            context.SavedReportQuerys.Find(reportId);

        if (parentReportQuery == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundReport, reportId,
                $"Invalid report id '{reportId}', can't schedule a non-existent report.");
        }

        // The prior schedule is read before the update so the audit entry can record old and new
        // values.
        var oldReportSchedule = ReportScheduleDatabaseService.GetReportScheduleByReportId(context, reportId);

        if (oldReportSchedule == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundReportSchedule, reportId,
                $"Invalid report id '{reportId}', can't find non-existent report schedule.");
        }

        var updatedReportSchedule =
            ReportScheduleDatabaseService.UpdateReportSchedule(context, reportId, updatedReportScheduleView);

        // The job scheduler receives the entity returned after the row has been changed.
        ReportJobsSchedulerService.UpdateScheduledJobAsync(updatedReportSchedule);

        AuditLoggingService.ReportScheduleUpdated(updatedReportSchedule.Id, updatedReportSchedule,
            oldReportSchedule, parentReportQuery.Name);
    }

    /// <summary>
    /// Removes a report's schedule and its job; the saved report itself stays.
    /// </summary>
    public async ValueTask DeleteScheduledReportAsync(ApplicationDbContext context, int reportId)
    {
        var reportInfo = await context.SavedReportQuerys.FindAsync(reportId);

        if (reportInfo == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundReport, reportId,
                $"Invalid report id '{reportId}', can't schedule a non-existent report.");
        }

        var reportSchedule = ReportScheduleDatabaseService.GetReportScheduleByReportId(context, reportId);

        if (reportSchedule == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundReportSchedule, reportId,
                $"Invalid report id '{reportId}', can't find non-existent report schedule.");
        }

        // The job is removed first and then the row; the report name read above labels the audit
        // entry.
        await ReportJobsSchedulerService.DeleteScheduledJobAsync(reportSchedule);
        ReportScheduleDatabaseService.DeleteReportSchedule(context, reportId);

        AuditLoggingService.ReportScheduleDeleted(reportSchedule.Id, reportSchedule, reportInfo.Name);
    }

    /// <summary>
    /// Finds saved reports by stored property IDs and returns them as views with columns and links;
    /// the total comes from the database service.
    /// </summary>
    public async Task<(int totalCount, List<SavedReportQueryView> items)> FetchSavedReportListByStoredPropertyIdsAsync(
        ApplicationDbContext context, List<string> propertyIds, int? take)
    {
        var (total, reports) = await SavedReportQueryDatabaseService
            .FetchSavedReportListByStoredPropertyIdsAsync(context, propertyIds)
            .ConfigureAwait(false);

        // Views are built with no read-only marks, and reports without links are dropped, so the
        // list can be shorter than the total.
        var reportViews = await FetchColumnsDevicesAndBuildSavedReportQueryViewAsync(context, reports)
            .ConfigureAwait(false);

        return (total, reportViews.ToList());
    }

    /// <summary>
    /// Passes straight to the database service and returns entities, not views.
    /// </summary>
    public async Task<(int totalCount, List<SavedReportQuery> items)> FetchSavedReportListByGroupIdAsync(
        ApplicationDbContext context, List<int> groupIds, int? take)
    {
        return await SavedReportQueryDatabaseService.FetchSavedReportListByGroupIdsAsync(context, groupIds, take)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Batch-loads columns and the three link kinds for the given reports and turns them into
    /// views.
    /// </summary>
    private async Task<IEnumerable<SavedReportQueryView>>
        FetchColumnsDevicesAndBuildSavedReportQueryViewAsync(ApplicationDbContext context, IEnumerable<SavedReportQuery> reports)
    {
        // Distinct so a report listed twice is looked up once; the reports themselves are still
        // iterated as given.
        var reportIds = reports
            .Select(x => x.Id)
            .Distinct()
            .ToList();

        var reportColumns = await SavedReportQueryDatabaseService
            .GetColumnInfoBySavedReportQueryIdAsync(context, reportIds)
            .ConfigureAwait(false);

        var reportQueryDevices = await SavedReportQueryDatabaseService.GetReportQueryDeviceIdsAsync(context, reportIds)
            .ConfigureAwait(false);

        var reportQueryGroups = await SavedReportQueryDatabaseService.GetReportQueryGroupIdsAsync(context, reportIds)
            .ConfigureAwait(false);

        var reportQueryTypes = await SavedReportQueryDatabaseService.GetReportQueryDeviceTypeIdsAsync(context, reportIds)
            .ConfigureAwait(false);

        return BuildSavedReportQueryView(reports, Array.Empty<int>(), reportColumns, reportQueryDevices, reportQueryGroups, reportQueryTypes);
    }

    /// <summary>
    /// Joins reports to their columns and links in memory. Each input list is grouped by
    /// SavedReportQueryId into a dictionary, so each report's rows are found by key rather than by
    /// scanning the lists.
    /// </summary>
    private IEnumerable<SavedReportQueryView> BuildSavedReportQueryView(
        IEnumerable<SavedReportQuery> reports, IReadOnlyCollection<int> readOnlyReports,
        IEnumerable<SavedReportQueryColumn> reportColumns,
        IReadOnlyList<SavedReportQueryToDeviceIds> reportQueryDeviceIds,
        IReadOnlyList<SavedReportQueryToGroupIds> reportQueryGroupIds,
        IReadOnlyList<SavedReportQueryToDeviceTypeIds> reportQueryDeviceTypeIds)
    {
        var queryViews = new List<SavedReportQueryView>();
        var reportQueryColumns = reportColumns
            .GroupBy(x => x.SavedReportQueryId)
            .ToDictionary(x => x.Key, grouping => grouping.ToList());

        var reportQueryDeviceIdsGroups = reportQueryDeviceIds
            .GroupBy(x => x.SavedReportQueryId)
            .ToDictionary(x => x.Key, grouping => grouping.Select(y => y.DeviceId).ToList());

        var reportQueryGroupIdsGroups = reportQueryGroupIds
            .GroupBy(x => x.SavedReportQueryId)
            .ToDictionary(x => x.Key, grouping => grouping.Select(y => y.GroupId).ToList());

        var reportQueryDeviceTypeIdsGroups = reportQueryDeviceTypeIds
            .GroupBy(x => x.SavedReportQueryId)
            .ToDictionary(x => x.Key, grouping => grouping.Select(y => y.DeviceTypeId).ToList());

        // One shared empty list is the fallback for any report without rows of a given link kind.
        var emptyList = new List<int>();

        foreach (var report in reports)
        {
            var deviceIds = reportQueryDeviceIdsGroups.GetOrDefault(report.Id, emptyList);
            var groupIds = reportQueryGroupIdsGroups.GetOrDefault(report.Id, emptyList);
            var deviceTypeIds = reportQueryDeviceTypeIdsGroups.GetOrDefault(report.Id, emptyList);

            // A report with no devices, groups or device types is left out; e.g. a report with
            // only column rows yields no view.
            if (deviceIds.Count > 0 || groupIds.Count > 0 || deviceTypeIds.Count > 0)
            {
                var columns = reportQueryColumns.GetOrDefault(report.Id, []);
                var queryView = Map(report, columns, deviceIds, groupIds, deviceTypeIds);
                // ReadOnly is true when the report's ID appears in readOnlyReports; callers pass
                // the partially restricted IDs or an empty array.
                queryView.ReadOnly = readOnlyReports.Contains(report.Id);
                queryViews.Add(queryView);
            }
        }

        return queryViews;
    }

    /// <summary>
    /// Turns a saved report and its lists into a view. Columns are filtered by report ID again, so
    /// a list holding other reports' columns still yields only this report's.
    /// </summary>
    private static SavedReportQueryView Map(
        SavedReportQuery report,
        List<SavedReportQueryColumn> columns,
        List<int> deviceIds,
        List<int> groupIds,
        List<int> deviceTypeIds)
    {
        var displayColumnInfos = columns.Where(c => c.SavedReportQueryId == report.Id)
            .Select(x => new SavedReportQueryColumnView()
            {
                ColumnOrder = x.ColumnOrder,
                ColumnWidth = x.ColumnWidth,
                PropertyId = x.PropertyId
            }).ToList();
        return new SavedReportQueryView(report, deviceIds, groupIds, deviceTypeIds, displayColumnInfos);
    }

    /// <summary>
    /// Checks schedule fields. Enum values are compared as numbers, so any value outside
    /// Daily..Monthly or Custom..Last, such as an unnamed integer cast to the enum, is rejected.
    /// </summary>
    private static void ValidateReportScheduleInput(ReportScheduleView inputReportSchedule)
    {
        if (inputReportSchedule == null)
        {
            throw new InvalidArgumentException(ErrorCode.NullInput,
                "Null input report schedule.");
        }

        if (inputReportSchedule.ReportScheduleOccurence < ReportScheduleOccurence.Daily
            || inputReportSchedule.ReportScheduleOccurence > ReportScheduleOccurence.Monthly)
        {
            throw new InvalidArgumentException(ErrorCode.ReportScheduleInvalidReportScheduleOccurence,
                nameof(inputReportSchedule.ReportScheduleOccurence));
        }

        if (inputReportSchedule.RelativeDay < RelativeDay.Custom || inputReportSchedule.RelativeDay > RelativeDay.Last)
        {
            throw new InvalidArgumentException(ErrorCode.ReportScheduleInvalidRelativeDay,
                nameof(inputReportSchedule.RelativeDay));
        }

        // Without a Slack channel, email is the only delivery path, so recipients, subject and
        // body are all required.
        if (inputReportSchedule.SlackChannel == null)
        {
            if (inputReportSchedule.EmailRecipients.IsNullOrEmpty())
            {
                throw new InvalidArgumentException(ErrorCode.NullInput,
                    nameof(inputReportSchedule.EmailRecipients), "Cannot send report to no recipients.");
            }

            if (inputReportSchedule.EmailSubject == null)
            {
                throw new InvalidArgumentException(ErrorCode.NullInput,
                    nameof(inputReportSchedule.EmailSubject));
            }

            if (inputReportSchedule.EmailBody == null)
            {
                throw new InvalidArgumentException(ErrorCode.NullInput,
                    nameof(inputReportSchedule.EmailBody));
            }
        }

        // Without recipients, Slack is the only path: channel and message are required and each is
        // limited to SlackMessageTemplate.MessageMaxLength characters. When both a channel and
        // recipients are given, neither block runs.
        if (inputReportSchedule.EmailRecipients.IsNullOrEmpty())
        {
            if (inputReportSchedule.SlackChannel == null)
            {
                throw new InvalidArgumentException(ErrorCode.NullInput,
                    nameof(inputReportSchedule.SlackChannel));
            }

            if (inputReportSchedule.SlackChannel.Length > SlackMessageTemplate.MessageMaxLength)
            {
                throw new InvalidArgumentException(ErrorCode.InputSizeTooLarge,
                    nameof(inputReportSchedule.SlackChannel));
            }

            if (inputReportSchedule.SlackMessage == null)
            {
                throw new InvalidArgumentException(ErrorCode.NullInput,
                    nameof(inputReportSchedule.SlackMessage));
            }

            if (inputReportSchedule.SlackMessage.Length > SlackMessageTemplate.MessageMaxLength)
            {
                throw new InvalidArgumentException(ErrorCode.InputSizeTooLarge,
                    nameof(inputReportSchedule.SlackMessage));
            }
        }
    }

    /// <summary>
    /// Requires a stored EmailServerConfig setting that is enabled; each failure is logged and
    /// thrown as FailedOperationException.
    /// </summary>
    private void ValidateEmailServerConfiguration(ApplicationDbContext context)
    {
        EmailServerConfig? emailServerConfig =
            SettingsDatabaseService.FindSettingByName<EmailServerConfig>(context, "EmailServerConfig");

        if (emailServerConfig == null)
        {
            string message = "Cannot send email without email server configuration.";
            Log.Error(message);
            throw new FailedOperationException(ErrorCode.NotFoundEmailServerConfigSetting, message);
        }

        if (!emailServerConfig.Enabled)
        {
            string message = "Cannot send email when email server is disabled. ";
            Log.Error(message);
            throw new FailedOperationException(ErrorCode.EmailSendingEmailConfigDisabledError, message);
        }
    }

    /// <summary>
    /// Same rule for the stored SlackConfig setting.
    /// </summary>
    private void ValidateSlackConfiguration(ApplicationDbContext context)
    {
        SlackConfig? slackConfig =
            SettingsDatabaseService.FindSettingByName<SlackConfig>(context, "SlackConfig");

        if (slackConfig == null)
        {
            string message = "Cannot post slack message without slack configuration.";
            Log.Error(message);
            throw new FailedOperationException(ErrorCode.NotFoundSlackConfigSetting, message);
        }

        if (!slackConfig.Enabled)
        {
            string message = "Cannot post slack message when slack config is disabled. ";
            Log.Error(message);
            throw new FailedOperationException(ErrorCode.SlackConfigDisabled, message);
        }
    }

    /// <summary>
    /// Turns current-state rows into report entries lazily, one per device row. A null or empty
    /// propertyFilter keeps every property; otherwise only properties whose Id is in the list
    /// remain. Synthetic properties are added after filtering, so the filter never removes them.
    /// </summary>
    private IEnumerable<HistoricalDataEntryView> ConvertDBModelToDataView(
        IEnumerable<CurrentDataModel> entries, IReadOnlyList<string> propertyFilter)
    {
        foreach (var item in entries)
        {
            var props = DeviceStateService.GetPropertyLiteViewsFromState(item.StateLite);
            if (propertyFilter != null && propertyFilter.Count > 0)
            {
                props = props.Where(plv => propertyFilter.Contains(plv.Id));
            }

            var outProps = props.ToList();
            this.AuxiliaryPropertiesHelperService.AddSyntheticPropertiesToPropertyView(item, outProps);

            yield return new HistoricalDataEntryView(outProps, item.TimeStamp, item.DeviceId);
        }
    }

    /// <summary>
    /// Shared check for saving, updating and querying saved reports. Requires a name, exactly one
    /// non-empty criterion among DeviceIds, GroupIds and DeviceTypeIds, non-null column infos, and
    /// permission for the selected items.
    /// </summary>
    private void AddAndUpdateReportInfoCheck(ApplicationDbContext context, SavedReportQueryView checkReportInfo)
    {
        if (checkReportInfo == null)
        {
            throw new InvalidArgumentException(ErrorCode.ReportsNullCheckReportInfo,
                "Null action");
        }

        if (string.IsNullOrEmpty(checkReportInfo.Name))
        {
            throw new InvalidArgumentException(ErrorCode.ReportsInvalidReportName, nameof(checkReportInfo.Name));
        }

        // Null and empty lists count alike as absent.
        bool isItDeviceQuery = checkReportInfo.DeviceIds?.Any() == true;
        bool isItGroupQuery = checkReportInfo.GroupIds?.Any() == true;
        bool isItDeviceTypeQuery = checkReportInfo.DeviceTypeIds?.Any() == true;
        if (!isItDeviceQuery && !isItGroupQuery && !isItDeviceTypeQuery)
        {
            throw new InvalidArgumentException(ErrorCode.ReportsAllNullOrEmptyQueryParameters,
                "Null or empty query");
        }

        if (isItDeviceTypeQuery)
        {
            // Deduplication matters for the count comparison in ValidateDeviceTypeIdsInReports:
            // [3, 3] would otherwise find one type against a count of two. The list is written
            // back on the caller's object.
            checkReportInfo.DeviceTypeIds = checkReportInfo.DeviceTypeIds.Distinct().ToList();
            // Device-type validation runs before the too-many check, so DeviceTypeIds with an
            // unknown ID plus GroupIds fails as invalid device types.
            if (!ValidateDeviceTypeIdsInReports(checkReportInfo.DeviceTypeIds))
            {
                throw new InvalidArgumentException(ErrorCode.ReportsInvalidDeviceTypeIds, "Invalid Device Type Ids");
            }
        }

        // E.g. DeviceIds [1] with GroupIds [2] gives two true flags and is rejected.
        if (new[] {isItDeviceQuery, isItGroupQuery, isItDeviceTypeQuery}.Count(b => b) > 1)
        {
            throw new InvalidArgumentException(ErrorCode.ReportsTooManyQueryParameters,
                "Too many query parameters");
        }

        if (checkReportInfo.DisplayedColumnInfos == null)
        {
            throw new InvalidArgumentException(ErrorCode.ReportsNullDisplayedColumnInfosError,
                nameof(checkReportInfo.DisplayedColumnInfos));
        }

        if (!DataReportingAccessControl.CheckReportPermissions(context, checkReportInfo))
        {
            throw new UnauthorizedAccessException(ErrorCode.ReportQueryArrayItemNotAllowed,
                $"Some of the query items are not allowed");
        }
    }

    /// <summary>
    /// True only when every ID in the list matches a known device type that is not an OEM group;
    /// e.g. [3, 5] where 5 is an OEM group finds one match against two and fails.
    /// </summary>
    private bool ValidateDeviceTypeIdsInReports(List<int> deviceTypeIds)
    {
        return DeviceTypesInMemoryService.GetAll().Where(dt => deviceTypeIds.Contains(dt.Id)).Where(dt => !dt.OemGroup)
            .Select(dt => dt.Id).ToList().Count == deviceTypeIds.Count;
    }

    /// <summary>
    /// Null signals that the expanded query has neither device IDs nor device-type IDs; the caller
    /// then returns an empty result.
    /// </summary>
    private HistoricalDataQueryView? ExpandQueryWithSubGroupsAndSubTypes(ApplicationDbContext context,
        HistoricalDataQueryView queryView)
    {
        var expandedQueryView = CreateNewQueryViewForDeviceDeviceType(context, queryView);

        if (expandedQueryView.DeviceIds.IsNullOrEmpty() && expandedQueryView.DeviceTypeIds.IsNullOrEmpty())
        {
            return null;
        }

        return expandedQueryView;
    }

    /// <summary>
    /// Sort, filter and property lists are shared by reference with the incoming query; GroupIds is
    /// not set because groups are folded into DeviceIds.
    /// </summary>
    private HistoricalDataQueryView CreateNewQueryViewForDeviceDeviceType(ApplicationDbContext context,
        HistoricalDataQueryView queryView)
    {
        var newQueryView = new HistoricalDataQueryView
        {
            SortByField = queryView.SortByField,
            OptionalFilterQuery = queryView.OptionalFilterQuery,
            ExcludedNoIndexPropertyIds = queryView.ExcludedNoIndexPropertyIds,
            IncludedNoIndexPropertyIds = queryView.IncludedNoIndexPropertyIds,
            DeviceIds = GetDeviceIdsFromQuery(context, queryView).ToList(),
            DeviceTypeIds = GetDeviceTypeIdsFromQuery(queryView).ToList(),
        };

        return newQueryView;
    }

    /// <summary>
    /// Expands the groups with all their subgroups, keeps only the groups this user may see,
    /// collects their devices without duplicates, and keeps approved, non-deleted devices.
    /// </summary>
    private IEnumerable<int> GetGroupDevices(ApplicationDbContext context, IEnumerable<int> groupIds)
    {
        var subGroups = CacheManagerDeviceGroup.GetAllSubGroupsIncludeSelf(groupIds);
        var groupDevices = UserRolesFilteringHelper.FilterToAllowedGroupIdsForUser(context, subGroups)
            .SelectMany(gid => CacheManagerDeviceGroup.GetDeviceIdsByGroupId(gid))
            .Distinct()
            .ToList();
        var filteredGroupDevices = CacheManagerDevice.FilterDeviceIdsWhere(groupDevices, (device) => device.Approved && !device.Deleted);
        return filteredGroupDevices;
    }

    /// <summary>
    /// Checks if the at least one of the criteria fields is non null
    /// </summary>
    /// <param name="queryView"></param>
    /// <exception cref="InvalidArgumentException"></exception>
    public void ValidateQueryView(HistoricalDataQueryView queryView)
    {
        // A null queryView makes all three tests true, so it throws as well.
        if (queryView?.DeviceIds?.Any() != true &&
            queryView?.DeviceTypeIds?.Any() != true &&
            queryView?.GroupIds?.Any() != true
           )
        {
            throw new InvalidArgumentException(ErrorCode.ReportsTooManyQueryParameters, null);
        }
    }

    /// <summary>
    /// Each requested type is replaced by the IDs GetNonAbstractDerivedTypeIds returns for it, and
    /// duplicates across requested types are removed.
    /// </summary>
    private IEnumerable<int> GetDeviceTypeIdsFromQuery(HistoricalDataQueryView? queryView)
    {
        IEnumerable<int> deviceTypes = queryView?.DeviceTypeIds ?? Enumerable.Empty<int>();

        return deviceTypes
            .SelectMany(id =>
                DeviceTypesInMemoryService.GetNonAbstractDerivedTypeIds(id),
                (id, ids) => ids)
            .Distinct();
    }

    /// <summary>
    /// Explicit device IDs are combined with devices from the groups; Union removes duplicates, so
    /// [1, 2] plus group devices [2, 3] gives [1, 2, 3]. Only group devices pass the approved and
    /// not-deleted filter; explicit IDs are kept as given.
    /// </summary>
    private IEnumerable<int> GetDeviceIdsFromQuery(ApplicationDbContext context, HistoricalDataQueryView? queryView)
    {
        var gd = queryView?.DeviceIds ?? Enumerable.Empty<int>();
        var groups = queryView?.GroupIds ?? Enumerable.Empty<int>();
        var subGroupDevices = GetGroupDevices(context, groups) ?? Enumerable.Empty<int>();
        return gd.Union(subGroupDevices);
    }
}
