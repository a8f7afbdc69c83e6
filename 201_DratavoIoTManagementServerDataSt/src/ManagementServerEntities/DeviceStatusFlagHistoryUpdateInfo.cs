/*
 * Carries the values of one flag change without device id, key or time; every field is nullable or
 * a string, so unset fields stay null.
 */
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities
{
    public class DeviceStatusFlagHistoryUpdateInfo
    {
        public DeviceStatus? Status { get; set; }

        public ComplianceStatus? ComplianceStatus { get; set; }
        
        public int? RuleId { get; set; }
        
        public int? UserId { get; set; }

        public string Comment { get; set; }
    }
}
