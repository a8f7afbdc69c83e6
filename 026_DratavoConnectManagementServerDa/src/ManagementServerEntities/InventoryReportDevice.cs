using System;
using System.Text.Json.Serialization;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities
{
    /// <summary>
    /// Represents a network device discovered in a network inventory report
    /// </summary>
    public class InventoryReportDevice : IDatabaseEntity
    {
        /// <summary>
        /// The Unique identifier of the network report device on the database
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The id of the network inventory report
        /// </summary>
        public int InventoryReportId { get; set; }

        /// <summary>
        /// The id of the Device
        /// </summary>
        public int InventoryDeviceId { get; set; }

        /// <summary>
        /// Time when the Device was last seen in this report
        /// </summary>
        public DateTimeOffset? LastTimeAtThisReport { get; set; }
        
        /// <summary>
        /// Time when the Device was first seen at this ip in this report
        /// </summary>
        public DateTimeOffset? FirstTimeAtThisIP { get; set; }

        /// <summary>
        /// Flag to specify if a device was present in a network search
        /// </summary>
        public bool Seen { get; set; }

        /// <summary>
        /// The Network Inventory Device that the device belongs to
        /// </summary>
        [JsonIgnore]
        public virtual InventoryDevice InventoryDevice { get; set; }

        /// <summary>
        /// The Network Inventory Report that the device belongs to
        /// </summary>
        [JsonIgnore]
        public virtual InventoryReport InventoryReport { get; set; }
    }
}
