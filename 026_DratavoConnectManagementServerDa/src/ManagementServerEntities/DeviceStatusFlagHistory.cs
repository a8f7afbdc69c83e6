/*
 * Models device status history rows and the update request that produces them.
 * DeviceStatusFlagHistory is one stored record for one device. DeviceStatusFlagHistoryUpdate pairs
 * a set of device IDs with one DeviceStatusFlagHistoryUpdateInfo, so the same status, compliance
 * status, rule, user and comment apply to every listed device.
 */
using System;
using System.Text.Json.Serialization;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities
{
    public class DeviceStatusFlagHistory : IDatabaseEntity
    {
        /// <summary>
        /// Maximum Comment length, exposed as a public constant; the Comment setter itself does not
        /// apply it.
        /// </summary>
        public const int CommentMaxLength = 250;
        
        public int Id { get; set; }

        public DateTimeOffset EditDate { get; set; }

        public DeviceStatus? Status { get; set; }

        public int DeviceId { get; set; }

        public int? RuleId { get; set; }

        public int? UserId { get; set; }

        public string? Comment { get; set; }
        
        public ComplianceStatus? ComplianceStatus { get; set; }

        public virtual SecurityUser? User { get; set; }
    }
    
    /// <summary>
    /// A work unit of updating device status and optionally adding a history record based on the data in the object.
    /// </summary>
    public class DeviceStatusFlagHistoryUpdate
    {
        public int[] DeviceIds { get; set; }
        public DeviceStatusFlagHistoryUpdateInfo UpdateInfo { get; set; }


        /// <summary>
        /// Wraps the single device ID in a one-element array and keeps the given info object by
        /// reference, so later edits to that object are visible here.
        /// </summary>
        public DeviceStatusFlagHistoryUpdate(int deviceId, DeviceStatusFlagHistoryUpdateInfo updateInfo)
        {
            DeviceIds = new[]
            {
                deviceId
            };
            UpdateInfo = updateInfo;
        }

        /// <summary>
        /// Stores deviceIds as given, without copying the array, and builds a fresh info object
        /// from the separate values.
        /// </summary>
        public DeviceStatusFlagHistoryUpdate(int[] deviceIds, DeviceStatus? status, ComplianceStatus? complianceStatus,
            int? ruleId, int? userId, string? comment)
        {
            DeviceIds = deviceIds;
            UpdateInfo = new DeviceStatusFlagHistoryUpdateInfo()
            {
                Status = status,
                ComplianceStatus = complianceStatus,
                RuleId = ruleId,
                UserId = userId,
                Comment = comment
            };
        }
    }
    
    public class DeviceStatusFlagHistoryUpdateInfo
    {
        public DeviceStatus? Status { get; set; }
        public ComplianceStatus? ComplianceStatus { get; set; }
        public int? RuleId { get; set; }
        public int? UserId { get; set; }
        public string? Comment { get; set; }
    }
}
