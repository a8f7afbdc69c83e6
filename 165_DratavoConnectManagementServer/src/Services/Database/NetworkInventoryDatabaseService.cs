/*
 * Reads and writes the network inventory through an Entity Framework context that the caller
 * passes into each method: devices, reports, the links between them, report warnings and protocol
 * adapter configs. Report reads eagerly load adapter configs and warnings, and report-device reads
 * load the linked device, through two shared private query builders. Writes stage their changes on
 * the context and then save them together in one SaveChangesAsync call per method. Page and
 * summary queries add an optional substring filter from PageOptions.Query and then pass the query
 * to PaginateAsync.
 */
using System.Data.Common;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Serilog;
using Dratavo.Connect.Common.NetworkInventory;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.Common;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;

namespace Dratavo.Connect.ManagementServer.Services.Database;

public class NetworkInventoryDatabaseService : INetworkInventoryDatabaseService
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

    /// <summary>
    /// Pairs each InventoryDeviceMangedIn value with its name, built once per type.
    /// GetReportDevicesPageAsync uses it to turn search text into matching enum values in memory,
    /// because the database stores the enum and not its name.
    /// </summary>
    private static readonly List<Tuple<string, InventoryDeviceMangedIn>> managedInStringToEnum = Enum.GetValues(typeof(InventoryDeviceMangedIn))
        .Cast<InventoryDeviceMangedIn>()
        .Select(x => new Tuple<string, InventoryDeviceMangedIn>(x.ToString(), x))
        .ToList();

    #region Inventory Summary

    /// <summary>
    /// Build summary querable
    /// </summary>
    /// <param name="dbContext">Database context</param>
    /// <param name="reportId">Optional report Id</param>
    /// <param name="pageOptions">Pagination options</param>
    public async Task<PaginatedItems<InventorySummary>> GetInventorySummaryAsync(ApplicationDbContext dbContext, int? reportId, PageOptions pageOptions)
    {
        // With a report id, only devices linked to that report are summarised, and a device is
        // reached through its link row. Without one, every inventory device is included.
        IQueryable<InventoryDevice> sourceQuery = reportId.HasValue ? dbContext.InventoryReportDevices.Where(x => x.InventoryReportId == reportId.Value).Select(x => x.InventoryDevice) : dbContext.InventoryDevices;

        // Devices are grouped by manufacturer and model. For example, three devices of one make
        // and model become a single InventorySummary with Count 3.
        var summaryDevicesQuery = sourceQuery
            .GroupBy(x => new { x.Manufacturer, x.Model })
            .OrderBy(y => y.Key.Manufacturer)
            .Select(z => new InventorySummary
            {
                Manufacturer = z.Key.Manufacturer,
                Model = z.Key.Model,
                Count = z.Count()
            });

        var pattern = pageOptions.Query;
        if (!string.IsNullOrEmpty(pattern))
        {
            // The filter runs after grouping, so it tests each summary's Model or Manufacturer,
            // not the fields of single devices.
            summaryDevicesQuery = summaryDevicesQuery
                .Where(x =>
                    x.Model.Contains(pattern) ||
                    x.Manufacturer.Contains(pattern)
                );
        }

        return await summaryDevicesQuery.PaginateAsync(x => x.Manufacturer, pageOptions).ConfigureAwait(false);
    }

    #endregion

    #region Inventory Statistics

    /// <inheritdoc />
    public async Task<InventoryStatistics> GetInventoryStatisticsAsync(ApplicationDbContext dbContext, int? reportId = null)
    {
        // Starts with default counts; a missing report returns this object unchanged.
        var statistics = new InventoryStatistics();

        if (reportId.HasValue)
        {
            IQueryable<InventoryReportDevice> query = dbContext.InventoryReportDevices;

            // load report
            var report = await dbContext.InventoryReports
                .FirstOrDefaultAsync(x => x.Id == reportId)
                .ConfigureAwait(false);
            if (report == null)
            {
                return statistics;
            }

            // All following counts are limited to link rows of this report.
            query = query.Where(x => x.InventoryReportId == reportId);

            // found last search time
            if (report.LastSearchStartedAt.HasValue && report.LastSearchFinishedAt.HasValue)
            {
                // The window includes its start and excludes its finish. A link last seen exactly
                // at LastSearchFinishedAt is not counted as found.
                statistics.FoundDevicesCount = await query
                    .CountAsync(x => x.LastTimeAtThisReport >= report.LastSearchStartedAt.Value && x.LastTimeAtThisReport < report.LastSearchFinishedAt.Value)
                    .ConfigureAwait(false);
            }

            // new from last search between previous time and last search time
            if (report.PreviousSearchStartedAt.HasValue && report.PreviousSearchFinishedAt.HasValue)
            {
                statistics.PreviouseSearchDate = report.PreviousSearchFinishedAt;
                // This counts links first made since the last search started, i.e. devices the
                // last search found for the first time in this report.
                statistics.NewDevicesCount = await query
                    .CountAsync(x => x.FirstTimeAtThisIP >= report.LastSearchStartedAt)
                    .ConfigureAwait(false);
            }
            else
            {
                // With no complete previous search, every device found by the last search is
                // treated as new.
                statistics.NewDevicesCount = statistics.FoundDevicesCount;
            }

            // total count
            statistics.TotalDevicesCount = await query
                .CountAsync()
                .ConfigureAwait(false);

            // Only link rows with a positive InventoryDeviceId are used, and null models are
            // dropped before the distinct count, so devices without a model add nothing.
            statistics.ModelsCount = await query
                .Where(x => x.InventoryDeviceId > 0)
                .Select(x => x.InventoryDevice.Model)
                .Where(x => x != null)
                .Distinct()
                .CountAsync()
                .ConfigureAwait(false);

            statistics.ManufacturersCount = await query
                .Where(x => x.InventoryDeviceId > 0)
                .Select(x => x.InventoryDevice.Manufacturer)
                .Where(x => x != null)
                .Distinct()
                .CountAsync()
                .ConfigureAwait(false);


        }
        else
        {
            // The whole-inventory case has no report and no search times, so FoundDevicesCount,
            // NewDevicesCount and PreviouseSearchDate keep their defaults.
            var query = dbContext.InventoryDevices;

            statistics.TotalDevicesCount = await query
                .CountAsync()
                .ConfigureAwait(false);

            statistics.ModelsCount = await query
                .Select(x => x.Model)
                .Where(x => x != null)
                .Distinct()
                .CountAsync()
                .ConfigureAwait(false);

            statistics.ManufacturersCount = await query
                .Select(x => x.Manufacturer)
                .Where(x => x != null)
                .Distinct()
                .CountAsync()
                .ConfigureAwait(false);
        }

        return statistics;
    }

    #endregion

    #region Inventory Reports

    public async Task<InventoryReport> CreateReportAsync(ApplicationDbContext dbContext, InventoryReport model)
    {
        // Add returns the tracked entity. Any store-generated keys are filled in on it after the
        // save, and that entity is what the method returns.
        model = dbContext.InventoryReports.Add(model).Entity;
        if (model.ProtocolAdapterSelection != null)
        {
            // The adapter configs are added explicitly, so they are saved in the same
            // SaveChangesAsync call as the report.
            dbContext.InventoryReportProtocolAdapterConfigs.AddRange(model.ProtocolAdapterSelection);
        }
        await dbContext.SaveChangesAsync()
            .ConfigureAwait(false);
        return model;
    }

    public async Task<InventoryReport> DeleteReportAsync(ApplicationDbContext dbContext, int id)
    {
        // An unknown id returns null and saves nothing.
        var report = await dbContext.InventoryReports
            .Where(x => x.Id == id)
            .FirstOrDefaultAsync()
            .ConfigureAwait(false);

        if (report != null)
        {
            dbContext.InventoryReports.Remove(report);
            await dbContext.SaveChangesAsync()
                .ConfigureAwait(false);
        }

        return report;
    }

    public async Task<InventoryReport> GetReportAsync(ApplicationDbContext dbContext, int id)
    {
        // Returns null when no report has this id, otherwise the report with its adapter configs
        // and warnings loaded.
        return await InventoryReportQuerable(dbContext)
            .Where(x => x.Id == id)
            .FirstOrDefaultAsync()
            .ConfigureAwait(false);
    }

    public async Task<PaginatedItems<InventoryReport>> GetReportsPageAsync(ApplicationDbContext dbContext, PageOptions pageOptions)
    {
        return await InventoryReportQuerable(dbContext)
            .PaginateAsync(pageOptions, null)
            .ConfigureAwait(false);
    }

    public async Task<IEnumerable<InventoryReport>> GetReportsWithActiveSearchForTimeAsync(ApplicationDbContext dbContext, DateTimeOffset time)
    {
        // Both ends of the range are inclusive. A report missing either time cannot match, since a
        // comparison with a null column is not true in the database.
        return await InventoryReportQuerable(dbContext)
            .Where(x => x.LastSearchStartedAt <= time && x.LastSearchFinishedAt >= time)
            .ToListAsync()
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Replaces the report's warnings as a whole: the old rows are removed and the new ones added,
    /// then one save commits both. Passing null just clears them. The new warnings'
    /// InventoryReportId is not set here, so callers must set it.
    /// </summary>
    public async Task UpdateReportWarnings(ApplicationDbContext context, int reportId, IEnumerable<InventoryReportWarning> warnings)
    {
        var warningsInDb = await context.InventoryReportWarnings
            .Where(x => x.InventoryReportId == reportId)
            .ToListAsync()
            .ConfigureAwait(false);
        context.InventoryReportWarnings.RemoveRange(warningsInDb);

        if (warnings != null)
        {
            context.InventoryReportWarnings.AddRange(warnings);
        }
        await context.SaveChangesAsync().ConfigureAwait(false);
    }

    public async Task<IEnumerable<InventoryReportWarning>> GetReportWarningsAsync(ApplicationDbContext context, int id)
    {
        return await context.InventoryReportWarnings
            .Where(x => x.InventoryReportId == id)
            .ToListAsync()
            .ConfigureAwait(false);
    }

    public async Task<IEnumerable<InventoryReportProtocolAdapterConfig>> DeleteReportConfigsAsync(ApplicationDbContext dbContext, IEnumerable<int> configsIds)
    {
        // Ids with no matching config are ignored. The returned list holds only the configs that
        // were actually removed.
        var configsInDb = await dbContext.InventoryReportProtocolAdapterConfigs
            .Where(x => configsIds.Contains(x.Id))
            .ToListAsync()
            .ConfigureAwait(false);

        dbContext.InventoryReportProtocolAdapterConfigs.RemoveRange(configsInDb);
        await dbContext.SaveChangesAsync().ConfigureAwait(false);
        return configsInDb;
    }

    private IQueryable<InventoryReport> InventoryReportQuerable(ApplicationDbContext dbContext)
    {
        // Shared by every report read so that callers always get ProtocolAdapterSelection and
        // Warnings loaded.
        return dbContext.InventoryReports
        .Include(x => x.ProtocolAdapterSelection)
        .Include(x => x.Warnings);
    }

    #endregion

    #region Inventory Devices

    public async Task<IEnumerable<InventoryDevice>> CreateDevicesAsync(
        ApplicationDbContext dbContext,
        IEnumerable<InventoryDevice> models)
    {
        // Every device is staged before one save, so they are written together. The returned list
        // holds the tracked entities, carrying any generated keys.
        var createdDevices = new List<InventoryDevice>();
        foreach (var model in models)
        {
            createdDevices.Add(dbContext.InventoryDevices.Add(model).Entity);
        }
        await dbContext.SaveChangesAsync()
            .ConfigureAwait(false);
        return createdDevices;
    }

    public async Task<IEnumerable<InventoryDevice>> GetDevicesAsync(ApplicationDbContext dbContext, IEnumerable<int> ids)
    {
        // Ids with no matching device are left out of the result without error.
        return await dbContext.InventoryDevices
            .Where(x => ids.Contains(x.Id))
            .ToListAsync()
            .ConfigureAwait(false);
    }

    public async Task<IEnumerable<InventoryDevice>> DeleteDevicesAsync(ApplicationDbContext dbContext, IEnumerable<int> ids)
    {
        // Returns the removed devices as they were loaded, so callers can still read their data
        // after deletion.
        var items = await dbContext.InventoryDevices
                .Where(x => ids.Contains(x.Id))
                .ToListAsync()
                .ConfigureAwait(false);

        dbContext.InventoryDevices.RemoveRange(items);
        await dbContext.SaveChangesAsync()
            .ConfigureAwait(false);

        return items;
    }

    public async Task RemoveDeviceIdsAsync(ApplicationDbContext dbContext, IEnumerable<int> ids)
    {
        // The ids here are DeviceId values, not inventory Ids. Matching inventory rows are kept,
        // and only their DeviceId link is set to null.
        var items = await dbContext.InventoryDevices
                .Where(x => (x.DeviceId != null) && ids.Contains(x.DeviceId.Value))
                .ToListAsync()
                .ConfigureAwait(false);

        items.ForEach(item => item.DeviceId = null);
        await dbContext.SaveChangesAsync()
            .ConfigureAwait(false);
    }

    public async Task<PaginatedItems<InventoryDevice>> GetDevicesPageAsync(ApplicationDbContext dbContext, PageOptions pageOptions)
    {
        IQueryable<InventoryDevice> query = dbContext.InventoryDevices;

        var pattern = pageOptions.Query;
        if (!String.IsNullOrEmpty(pattern))
        {
            // A device matches when any listed text column contains the pattern. For ManagedIn,
            // each of the three named values matches only when the device has that value and the
            // value's name contains the pattern.
            query = query.Where(x =>
                x.Description.Contains(pattern) ||
                x.DeviceName.Contains(pattern) ||
                x.HostName.Contains(pattern) ||
                x.Ip.Contains(pattern) ||
                x.MacAddress.Contains(pattern) ||
                x.Manufacturer.Contains(pattern) ||
                x.Model.Contains(pattern) ||
                x.ProtocolAdapter.Name.Contains(pattern) ||
                ((x.ManagedIn == InventoryDeviceMangedIn.NotManaged) && InventoryDeviceMangedIn.NotManaged.ToString().Contains(pattern)) ||
                ((x.ManagedIn == InventoryDeviceMangedIn.MdmDevice) && InventoryDeviceMangedIn.MdmDevice.ToString().Contains(pattern)) ||
                ((x.ManagedIn == InventoryDeviceMangedIn.MdmAgentless) && InventoryDeviceMangedIn.MdmAgentless.ToString().Contains(pattern))
            );
        }

        return await query
            .PaginateAsync(pageOptions, null)
            .ConfigureAwait(false);
    }

    public async Task<IEnumerable<InventoryDevice>> GetDevicesByMacAdressesAsync(ApplicationDbContext dbContext, IEnumerable<string> macs)
    {
        // Matches whole MacAddress values only; there is no partial or pattern match.
        return await dbContext.InventoryDevices
            .Where(x => macs.Contains(x.MacAddress))
            .ToListAsync()
            .ConfigureAwait(false);
    }

    #endregion

    #region Inventory Report Devices

    public async Task CreateReportDevicesAsync(ApplicationDbContext dbContext, int reportId, IEnumerable<InventoryReportDevice> models)
    {
        // Any report id already on the models is overwritten with reportId. The loop and AddRange
        // each enumerate models, so it should be a materialised collection.
        foreach (var inventoryReportDeviceModel in models)
        {
            inventoryReportDeviceModel.InventoryReportId = reportId;
        }

        dbContext.InventoryReportDevices.AddRange(models);
        await dbContext.SaveChangesAsync()
            .ConfigureAwait(false);
    }

    public async Task<IEnumerable<InventoryReportDevice>> GetReportDevicesAsync(
        ApplicationDbContext dbContext, int reportId, IEnumerable<int> deviceIds)
    {
        // Includes the linked InventoryDevice and limits the result to links of the given report.
        return await InventoryReportDeviceQueryable(dbContext)
            .Where(x => deviceIds.Contains(x.InventoryDeviceId) && x.InventoryReportId == reportId)
            .ToListAsync()
            .ConfigureAwait(false);
    }

    public async Task<IEnumerable<InventoryDevice>> DeleteReportDevicesAsync(ApplicationDbContext dbContext, int reportId, IEnumerable<int> deviceIds)
    {
        // Removes only the report-device links. The devices themselves stay in the inventory.
        var items = await dbContext.InventoryReportDevices
                .Where(x => deviceIds.Contains(x.InventoryDeviceId) && (x.InventoryReportId == reportId))
                .ToListAsync()
                .ConfigureAwait(false);

        dbContext.InventoryReportDevices.RemoveRange(items);
        await dbContext.SaveChangesAsync()
            .ConfigureAwait(false);

        var removedDeviceIds = items
            .Select(x => x.InventoryDeviceId)
            .ToList();

        // Loads the devices whose links were removed. This runs after the save, and the devices
        // still exist because only the links were deleted.
        return await dbContext.InventoryDevices.Where(x => removedDeviceIds.Contains(x.Id)).ToListAsync().ConfigureAwait(false);
    }

    private IQueryable<InventoryReportDevice> InventoryReportDeviceQueryable(ApplicationDbContext dbContext)
    {
        return dbContext.InventoryReportDevices
            .Include(x => x.InventoryDevice);
    }

    public async Task<PaginatedItems<InventoryReportDevice>> GetReportDevicesPageAsync(ApplicationDbContext dbContext, int reportId, PageOptions pageOptions)
    {
        var query = InventoryReportDeviceQueryable(dbContext);

        var pattern = pageOptions.Query;
        if (!String.IsNullOrEmpty(pattern))
        {
            // Computed in memory before the query. A pattern of "mdm", for example, yields
            // MdmDevice and MdmAgentless, because case is ignored. A pattern matching no enum name
            // yields an empty list, so that clause matches nothing.
            var managedIn = managedInStringToEnum.Where(x => x.Item1.Contains(pattern, StringComparison.InvariantCultureIgnoreCase)).Select(x => x.Item2).ToList();

            query = query.Where(x =>
                x.InventoryDevice.Description.Contains(pattern) ||
                x.InventoryDevice.DeviceName.Contains(pattern) ||
                x.InventoryDevice.HostName.Contains(pattern) ||
                x.InventoryDevice.Ip.Contains(pattern) ||
                x.InventoryDevice.MacAddress.Contains(pattern) ||
                x.InventoryDevice.Manufacturer.Contains(pattern) ||
                x.InventoryDevice.Model.Contains(pattern) ||
                x.InventoryDevice.ProtocolAdapter.Name.Contains(pattern) ||
                managedIn.Contains(x.InventoryDevice.ManagedIn)
            );
        }
        // The report restriction goes to PaginateAsync as its predicate rather than into the query
        // built above.
        return await query
            .PaginateAsync(pageOptions, x => x.InventoryReportId == reportId)
            .ConfigureAwait(false);
    }

    public async Task MarkReportDevicesAsSeenAsync(ApplicationDbContext dbContext, int reportId, IEnumerable<int> ids)
    {
        // Only unseen links are loaded, so the save writes just the rows that change. Calling it
        // again for the same ids changes nothing.
        foreach (var x in await dbContext.InventoryReportDevices
                .Where(x => (x.InventoryReportId == reportId) && ids.Contains(x.InventoryDeviceId) && (x.Seen == false))
                .ToArrayAsync()
                .ConfigureAwait(false))
        {
            x.Seen = true;
        }

        await dbContext.SaveChangesAsync().ConfigureAwait(false);
    }

    public async Task MarkReportAllDevicesAsSeenAsync(ApplicationDbContext dbContext, int reportId)
    {
        // Same as the method above, but for every unseen link of the report.
        foreach (var x in await dbContext.InventoryReportDevices
                .Where(x => (x.InventoryReportId == reportId) && (x.Seen == false))
                .ToArrayAsync()
                .ConfigureAwait(false))
        {
            x.Seen = true;
        }

        await dbContext.SaveChangesAsync().ConfigureAwait(false);
    }

    #endregion


    #region Protocol Adapter

    public async Task CleanupWhenProtocolAdapterDeletedAsync(ApplicationDbContext context, IEnumerable<int> protocolAdapterIds)
    {
        // The config removals, device updates and warning removals below are all staged first and
        // committed by the single save at the end.
        var configurations = await context.InventoryReportProtocolAdapterConfigs.Where(x => protocolAdapterIds.Contains(x.ProtocolAdapterId)).ToListAsync().ConfigureAwait(false);
        context.InventoryReportProtocolAdapterConfigs.RemoveRange(configurations);

        // Devices of a removed adapter stay in the inventory, with their ProtocolAdapterId cleared
        // to null.
        var devices = await context.InventoryDevices.Where(x => (x.ProtocolAdapterId != null) && protocolAdapterIds.Contains(x.ProtocolAdapterId.Value)).ToListAsync().ConfigureAwait(false);
        foreach (var device in devices)
        {
            device.ProtocolAdapterId = null;
        }

        var warnings = await context.InventoryReportWarnings.Where(x => (x.ProtocolAdapterId != null) && protocolAdapterIds.Contains(x.ProtocolAdapterId.Value)).ToListAsync().ConfigureAwait(false);
        context.InventoryReportWarnings.RemoveRange(warnings);

        await context.SaveChangesAsync().ConfigureAwait(false);
    }

    #endregion
}
