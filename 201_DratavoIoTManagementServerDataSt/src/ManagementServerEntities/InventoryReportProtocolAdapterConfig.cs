using System.Text.Json.Serialization;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities
{
    public class InventoryReportProtocolAdapterConfig : IDatabaseEntity
    {
        public int             Id                    { get; set; }
        public int             InventoryReportId     { get; set; }
        public int             ProtocolAdapterId     { get; set; }
        /// <summary>
        /// Null only for older reports made before configs existed; code reading it must handle
        /// null.
        /// </summary>
        public string          Range                 { get; set; } // A nullable string for legacy InventoryReport that don't have any ProtocolAdapterConfigs, it will be null for these old ones.

        [JsonIgnore]
        public virtual InventoryReport InventoryReport { get; set; }
        [JsonIgnore]
        public virtual ProtocolAdapter ProtocolAdapter { get; set; }
    }
}
