using System;
using System.Text.Json.Serialization;
using Dratavo.IoT.Common.NetworkInventory;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities
{
    /// <summary>
    /// Device found by network inventory, linked to a managed Device when DeviceId is set.
    /// </summary>
    public class InventoryDevice : IDatabaseEntity
    {
        /// <summary>
        /// Column length limits; values longer than these must be cut before saving.
        /// </summary>
        public const int DescriptionLength = 1024;
        public const int ModelLength = 256;
        public const int ManufacturerLength = 256;
        public const int MacLength = 256;
        public const int IpLength = 256;
        public const int HostnameLength = 256;
        public const int DevicenameLength = 256;

        public int       Id               { get; set; }
        public string    Ip               { get; set; }
        public string    MacAddress       { get; set; }
        public string    Manufacturer     { get; set; }
        public int?      ProtocolAdapterId { get; set; }
        public string    HostName         { get; set; }
        public string    Model            { get; set; }
        public int?      DeviceId         { get; set; } //DeviceID in Device Entity
        public string    Description      { get; set; }
        public string    DeviceName       { get; set; }
        public DateTimeOffset? LastUpdatedTime  { get; set; }// Last time of the entity's changed, add this column to let user know when the record is last updated.
        public DateTimeOffset? LastSeenTime    { get; set; }
        public DateTimeOffset? FirstSeenTime   { get; set; }
        /// <summary>
        /// Resets when the device's IP changes, unlike FirstSeenTime.
        /// </summary>
        public DateTimeOffset? FirstTimeAtThisIP { get; set; } // Show the first datetime that this IP has been assigned to this device
        public InventoryDeviceMangedIn ManagedIn { get; set; }

        [JsonIgnore]
        public virtual Device                 Device        { get; set; }
        [JsonIgnore]
        public virtual ProtocolAdapter        ProtocolAdapter { get; set; }
    }
}
