using System.Text.Json.Serialization;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities
{
    /// <summary>
    /// Represents a protocol adapter in a given network inventory report
    /// </summary>
    public class InventoryReportProtocolAdapterConfig : IDatabaseEntity
    {
        /// <summary>
        /// Unique Identifier of the inventory report protocol adapter config
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The Unique identifier of the network inventory report
        /// </summary>
        public int InventoryReportId { get; set; }

        /// <summary>
        /// The Unique identifier of the protocol adapter
        /// </summary>
        public int ProtocolAdapterId { get; set; }

        /// <summary>
        /// The network range
        /// </summary>
        public string Range { get; set; }

        /// <summary>
        /// The Network Inventory Report that the protocol adapter belongs to
        /// </summary>
        [JsonIgnore]
        public virtual InventoryReport InventoryReport { get; set; }
        
        /// <summary>
        /// The protocol adapter associated with the network inventory report
        /// </summary>
        [JsonIgnore]
        public virtual ProtocolAdapter ProtocolAdapter { get; set; }
    }
}
