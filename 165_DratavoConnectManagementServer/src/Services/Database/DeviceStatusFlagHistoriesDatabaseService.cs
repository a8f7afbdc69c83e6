/*
 * Reads, records and deletes per-device status flag history rows through an ApplicationDbContext
 * passed in by the caller. Upserting caps rows per device: once a device has reached the limit its
 * oldest row is overwritten, otherwise a new row is added. Deletion works through device ids in
 * chunks, and both write methods commit with SaveChangesAsync on that context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Serilog;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database
{
    public class DeviceStatusFlagHistoriesDatabaseService : IDeviceStatusFlagHistoriesDatabaseService
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Deferred query, run only when enumerated, so the context must still be open then; newest
        /// edits come first.
        /// </summary>
        public IEnumerable<DeviceStatusFlagHistory> FindByDeviceId(ApplicationDbContext context, int deviceId)
            => context.DeviceStatusFlagHistories
                .Where(c => c.DeviceId == deviceId)
                .OrderByDescending(h => h.EditDate);

        public async Task UpsertStatusFlagHistoryAsync(ApplicationDbContext context, Dictionary<int, DeviceStatusFlagHistoryUpdateInfo> itemsToUpdate, int historyLimit)
        {
            var deviceIds = itemsToUpdate.Keys;

            // Only devices already at or above historyLimit appear, each mapped to its oldest row
            // by EditDate. With a limit of 5, a device with 5 rows gets its oldest row reused; a
            // device with 3 rows is absent.
            var histories = await context.DeviceStatusFlagHistories
                .Where(x => deviceIds.Contains(x.DeviceId))
                .GroupBy(x => x.DeviceId)
                .Select(grp => new { Key = grp.Key, Count = grp.Count(), History = grp.OrderBy(x => x.EditDate).First() })
                .Where(grp => grp.Count >= historyLimit)
                .ToDictionaryAsync(k => k.Key, v => v.History).ConfigureAwait(false);

            // One timestamp is shared by every row written in this batch.
            var currentTime = DateTimeOffset.UtcNow;
            foreach (var deviceDirtyStatusInformation in itemsToUpdate.Keys)
            {
                // An absent device is below the limit, so a new row is tracked for insert.
                if (!histories.TryGetValue(deviceDirtyStatusInformation, out DeviceStatusFlagHistory deviceStatusFlagHistory))
                {
                    deviceStatusFlagHistory = new DeviceStatusFlagHistory();
                    context.DeviceStatusFlagHistories.Add(deviceStatusFlagHistory);
                }

                var updateItem = itemsToUpdate[deviceDirtyStatusInformation];

                deviceStatusFlagHistory.DeviceId = deviceDirtyStatusInformation;
                deviceStatusFlagHistory.Status = updateItem.Status;
                deviceStatusFlagHistory.ComplianceStatus = updateItem.ComplianceStatus;
                deviceStatusFlagHistory.UserId = updateItem.UserId;
                deviceStatusFlagHistory.RuleId = updateItem.RuleId;
                deviceStatusFlagHistory.EditDate = currentTime;
                deviceStatusFlagHistory.Comment = updateItem.Comment;
            }

            await context.SaveChangesAsync().ConfigureAwait(false);

            Log.Debug("Added {Count} histories", itemsToUpdate.Count);
        }

        public async Task DeleteDeviceStatusFlagHistoryByDeviceIdsAsync(ApplicationDbContext context,
            params int[] deviceIds)
        {
            Log.Information($"Deleting devices from device status flag history. Ids: {deviceIds.ToCommaSeparated()}");
            // Ids go in chunks of 1000 so each Contains list stays bounded; every chunk is its own
            // DeleteWhereAsync call.
            foreach (var batch in deviceIds.Chunk(1000))
            {
                await context.DeleteWhereAsync<DeviceStatusFlagHistory>(x => batch.AsEnumerable().Contains(x.DeviceId))
                    .ConfigureAwait(false);
            }

            await context.SaveChangesAsync().ConfigureAwait(false);
        }
    }
}
