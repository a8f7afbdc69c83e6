/*
 * Database entity for a warning on an inventory report, with an optional protocol adapter and
 * error code; both navigations are hidden from JSON.
 */
using System.Text.Json.Serialization;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities
{
    public class InventoryReportWarning : IDatabaseEntity
    {
        public int Id { get; set; }

        public int InventoryReportId { get; set; }

        public int? ProtocolAdapterId { get; set; }

        public int? ErrorCode { get; set; }

        [JsonIgnore]
        public virtual InventoryReport InventoryReport { get; set; }

        [JsonIgnore]
        public virtual ProtocolAdapter ProtocolAdapter { get; set; }
    }
}
