/*
 * Pairs one set of flag-change values with the device ids it applies to, so one
 * DeviceStatusFlagHistoryUpdateInfo can cover many devices.
 */
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities
{
    public class DeviceStatusFlagHistoryUpdate
    {
        public int[] DeviceIds { get; set; }

        public DeviceStatusFlagHistoryUpdateInfo UpdateInfo { get; set; }

        /// <summary>
        /// Wraps the single id in a one-element array and keeps the passed updateInfo reference as
        /// it is.
        /// </summary>
        public DeviceStatusFlagHistoryUpdate(int deviceId, DeviceStatusFlagHistoryUpdateInfo updateInfo)
        {
            DeviceIds = new int[] { deviceId };
            UpdateInfo = updateInfo;
        }

        /// <summary>
        /// Keeps deviceIds by reference without copying, and builds a fresh info object from the
        /// loose values.
        /// </summary>
        public DeviceStatusFlagHistoryUpdate(int[] deviceIds, DeviceStatus? status, ComplianceStatus? complianceStatus, int? ruleId, int? userId, string comment)
        {
            DeviceIds = deviceIds;
            UpdateInfo = new DeviceStatusFlagHistoryUpdateInfo
            {
                Status = status,
                ComplianceStatus = complianceStatus,
                RuleId = ruleId,
                UserId = userId,
                Comment = comment
            };
        }
    }
}
