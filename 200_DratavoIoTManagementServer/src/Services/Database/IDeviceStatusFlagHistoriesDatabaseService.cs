using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.IoT.ManagementServer.Services.Database;

/// <summary>
/// Device Status Flag History service interface.
/// </summary>
public interface IDeviceStatusFlagHistoriesDatabaseService
{
    /// <summary>
    /// Returns the history of all status flag changes.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="deviceId">The device id.</param>
    /// <returns>All status flag changes.</returns>
    IEnumerable<DeviceStatusFlagHistory> FindByDeviceId(ApplicationDbContext context, int deviceId);

    /// <summary>
    /// Upserts the device status flag history entries.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="itemsToUpdate">The items to upsert entries with update info.</param>
    /// <param name="historyLimit">The history limit.</param>
    /// <returns>The Task.</returns>
    Task UpsertStatusFlagHistoryAsync(
        ApplicationDbContext context,
        Dictionary<int, DeviceStatusFlagHistoryUpdateInfo> itemsToUpdate,
        int historyLimit);

    /// <summary>
    /// Deletes history entries related to a specific device.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="deviceIds">The device ids.</param>
    /// <returns>The Task.</returns>
    Task DeleteDeviceStatusFlagHistoryByDeviceIdsAsync(ApplicationDbContext context, params int[] deviceIds);
}
