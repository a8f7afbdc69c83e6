/*
 * Declares storage for per-device status flag histories: read one device's entries, upsert entries
 * for several devices at once under a history limit, and delete by one or more device ids, all on
 * a context the caller supplies.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
/// Database service for <see cref="DeviceStatusFlagHistory"/>.
/// </summary>
public interface IDeviceStatusFlagHistoriesDatabaseService
{
    IEnumerable<DeviceStatusFlagHistory> FindByDeviceId(ApplicationDbContext context, int deviceId);

    Task UpsertStatusFlagHistoryAsync(
        ApplicationDbContext context,
        Dictionary<int, DeviceStatusFlagHistoryUpdateInfo> itemsToUpdate,
        int historyLimit);

    Task DeleteDeviceStatusFlagHistoryByDeviceIdsAsync(
        ApplicationDbContext context,
        params int[] deviceIds);
}
