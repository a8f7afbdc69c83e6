using System;
using System.Text.Json.Serialization;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.Common.NetworkInventory;

namespace Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities
{
    /// <summary>
    /// Represents a network device
    /// </summary>
    public class InventoryDevice : IDatabaseEntity
    {
        /// <summary>
        /// The maximum length that can be stored in the database
        /// </summary>
        public const int DescriptionLength = 1024;

        /// <summary>
        /// The maximum length that can be stored in the database
        /// </summary>
        public const int ModelLength = 256;

        /// <summary>
        /// The maximum length that can be stored in the database
        /// </summary>
        public const int ManufacturerLength = 256;

        /// <summary>
        /// The maximum length that can be stored in the database
        /// </summary>
        public const int MacLength = 256;

        /// <summary>
        /// The maximum length that can be stored in the database
        /// </summary>
        public const int IpLength = 256;

        /// <summary>
        /// The maximum length that can be stored in the database
        /// </summary>
        public const int HostnameLength = 256;

        /// <summary>
        /// The maximum length that can be stored in the database
        /// </summary>
        public const int DevicenameLength = 256;

        /// <summary>
        /// The id of the network device
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The IP Address of the network device
        /// </summary>
        public string Ip { get; set; }

        /// <summary>
        /// The Mac Address of the network device
        /// </summary>
        public string MacAddress { get; set; }

        /// <summary>
        /// The manufacturer of the network device
        /// </summary>
        public string Manufacturer { get; set; }

        /// <summary>
        /// The Unique identifier of the protocol adapter that managed the device
        /// </summary>
        public int? ProtocolAdapterId { get; set; }

        /// <summary>
        /// The network device name
        /// </summary>
        public string HostName { get; set; }

        /// <summary>
        /// The model of the network device
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// The Unique identifier of the device on the database
        /// </summary>
        public int? DeviceId { get; set; }
        
        /// <summary>
        /// The Description of the network device
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The name of the network devices.
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        /// The time when the network device was updated
        /// </summary>
        public DateTimeOffset? LastUpdatedTime { get; set; }

        /// <summary>
        /// The time when the network device was last seen
        /// </summary>
        public DateTimeOffset? LastSeenTime { get; set; }

        /// <summary>
        /// The time when the network device was first seen
        /// </summary>
        public DateTimeOffset? FirstSeenTime { get; set; }
        
        /// <summary>
        /// The time when the network device first discovered by an inventory report.
        /// </summary>
        public DateTimeOffset? FirstTimeAtThisIP { get; set; }

        /// <summary>
        /// Indicates whether the device is still in a device group or not.
        /// </summary>
        public InventoryDeviceMangedIn ManagedIn { get; set; }
        
        /// <summary>
        /// Device that contains the unmanaged devices
        /// </summary>
        [JsonIgnore]
        public virtual Device Device { get; set; }
        
        /// <summary>
        /// ProtocolAdapter that contains the unmanaged devices
        /// </summary>
        [JsonIgnore]
        public virtual ProtocolAdapter ProtocolAdapter { get; set; }
    }
}
