using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities
{
    /// <summary>
    /// Persisted device. Ordering and CompareTo use Id only.
    /// </summary>
    public class Device : IDatabaseEntity, IDevice, IComparable<IDevice>
    {
        /// <summary>
        /// Upper bound on the length of Name.
        /// </summary>
        public const int NameMaxLength = 150;

        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// DeviceType is not connected to DeviceType entity using Entity Framework Core relationship is because DeviceType is cached entity and virtual tables
        /// from InMemoryEntityAccessor cannot be used in relationships.
        /// </summary>
        public int? DeviceTypeId { get; set; }

        /// <summary>
        /// NOSONAR: As agreed with Security team, we are making an exception to the rule: EFCore Protocol Adapter and Protocol Instance relationships exception should be removed.
        /// This change removes their custom constraint names (HashedDeviceProtocolFK,HashedAdapterIdFK, etc...).
        /// While the foreign keys and default indexes remain, the custom names are removed to align with database convention,
        /// and additional indexes are preserved via migrations to avoid behavioral regression.
        /// </summary>
        public int? ProtocolAdapterId { get; set; }
        /// <summary>
        /// Required, unlike the nullable adapter and instance ids.
        /// </summary>
        public int ProtocolId { get; set; }
        /// <summary>
        /// NOSONAR: As agreed with Security team, we are making an exception to the rule: EFCore Protocol Instance relationships exception should be removed.
        /// This change removes their custom constraint names (HashedDeviceProtocolInstanceFK, etc...).
        /// While the foreign keys and default indexes remain, the custom names are removed to align with database convention,
        /// and additional indexes are preserved via migrations to avoid behavioral regression.
        /// </summary>
        public int? ProtocolInstanceId { get; set; }
        /// <summary>
        /// Identifies the device in the form used by protocol adapters, separate from the database
        /// Id.
        /// </summary>
        public string InternalId { get; set; }
        public bool Approved { get; set; }
        public bool Deleted { get; set; }
        public DateTimeOffset? ApprovalDate { get; set; }
        public DateTimeOffset? LastUpdate { get; set; }
        public DateTimeOffset DiscoverDate { get; set; }
        public string Fingerprint { get; set; }
        public string ActiveIpAddress { get; set; }
        public DateTimeOffset? LastSeenTime { get; set; }
        public ConnectionStatus ConnectionStatus { get; set; }
        public DateTimeOffset? LastConnectionCheckTime { get; set; }
        public DateTimeOffset? LastConnectionUpdateTime { get; set; }
        public int? RemoteControlPaId { get; set; }
        public ComplianceStatus ComplianceStatus { get; set; }
        public bool NewFirmwareAvailable { get; set; }
        public bool UnenrolledManually { get; set; }

        /// <summary>
        /// The navigation properties are ignored by System.Text.Json, so serializing a Device does
        /// not pull in the related entities.
        /// </summary>
        [JsonIgnore]
        public virtual ProtocolDefinition Protocol { get; set; }

        [JsonIgnore]
        public virtual ProtocolAdapter ProtocolAdapter { get; set; }

        [JsonIgnore]
        public virtual ProtocolInstance ProtocolInstance { get; set; }

        /// <summary>
        /// New devices start as Green.
        /// </summary>
        public DeviceStatus Status { get; set; } = DeviceStatus.Green;

        [JsonIgnore]
        public virtual ICollection<DeviceInDeviceGroup> DeviceInDeviceGroups { get; set; } = new List<DeviceInDeviceGroup>();

        /// <summary>
        /// Returns null unless the instance is present and connected. Even then, a null adapter
        /// also gives null.
        /// </summary>
        public static string GetProtocolAdapterName(ProtocolAdapter protocolAdapter, ProtocolInstance protocolInstance)
        {
            if (protocolInstance == null || !protocolInstance.IsConnected)
            {
                return null;
            }

            return protocolAdapter?.Name;
        }

        /// <summary>
        /// Returns null unless the instance is present and connected.
        /// </summary>
        public static string GetProtocolInstanceName(ProtocolInstance protocolInstance)
        {
            if (protocolInstance == null || !protocolInstance.IsConnected)
            {
                return null;
            }

            return protocolInstance?.Name;
        }

        /// <summary>
        /// Compares only Id, so two devices with the same Id compare as equal. A null argument
        /// throws NullReferenceException.
        /// </summary>
        public int CompareTo(IDevice other)
        {
            return Id.CompareTo(other.Id);
        }
    }
}
