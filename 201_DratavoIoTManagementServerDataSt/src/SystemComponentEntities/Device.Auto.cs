/*
 * Stores one device: its identity and type, the protocol, protocol adapter and protocol instance
 * it uses, its approval, deletion and compliance state, and its connection timestamps. Navigation
 * objects for protocol, adapter, instance and group memberships are marked JsonIgnore, so
 * System.Text.Json skips them when serializing. Two static helpers turn an adapter and an instance
 * into display names and return null unless the instance is present and connected.
 */
using Dratavo.IoT.ProtocolDefinitions.Models.Devices;
using Dratavo.IoT.Common;
using System.Text.Json.Serialization;
using System.Collections.Generic;
using System;

namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    public class Device : IDatabaseEntity, IDevice
    {

        public int Id
        {
            get; set;
        }

        public string Name
        {
            get; set;
        }

        public string Description
        {
            get; set;
        }

        public int? DeviceTypeId
        {
            get; set;
        }

        public int? ProtocolAdapterId
        {
            get; set;
        }

        /// <summary>
        /// ProtocolId cannot be null, while the adapter and instance ids can, so a device may lack
        /// an adapter or an instance.
        /// </summary>
        public int ProtocolId
        {
            get; set;
        }

        public int? ProtocolInstanceId
        {
            get; set;
        }

        public string InternalId
        {
            get; set;
        }

        public bool Approved
        {
            get; set;
        }

        public bool Deleted
        {
            get; set;
        }

        /// <summary>
        /// Null if feature not supported by the protocol. NotApproved (False) if Approvals supported and approval not yet received. Approved (True) when approved. Replaces the Approved boolean?
        /// </summary>
        public DateTimeOffset? ApprovalDate
        {
            get; set;
        }

        /// <summary>
        /// Null if feature not supported by the protocol
        /// </summary>
        public DateTimeOffset? LastUpdate
        {
            get; set;
        }

        public DateTimeOffset DiscoverDate
        {
            get; set;
        }

        public string Fingerprint
        {
            get; set;
        }

        public string ActiveIpAddress
        {
            get; set;
        }

        /// <summary>
        /// Null if feature not supported by the protocol. Replaces the LastSeen boolean?
        /// </summary>
        public DateTimeOffset? LastSeenTime
        {
            get; set;
        }

        public ConnectionStatus ConnectionStatus
        {
            get; set;
        }

        public DateTimeOffset? LastConnectionCheckTime
        {
            get; set;
        }

        public DateTimeOffset? LastConnectionUpdateTime
        {
            get; set;
        }

        public int? RemoteControlPaId
        {
            get; set;
        }

        public ComplianceStatus ComplianceStatus
        {
            get; set;
        }

        /// <summary>
        /// New devices start as DeviceStatus.Green unless a caller sets another value.
        /// </summary>
        public DeviceStatus Status
        {
            get; set;
        } = DeviceStatus.Green;

        public bool NewFirmwareAvailable
        {
            get; set;
        }


        [JsonIgnore]
        public virtual ProtocolDefinition Protocol
        {
            get; set;
        }

        [JsonIgnore]
        public virtual ProtocolAdapter ProtocolAdapter
        {
            get; set;
        } = null;

        [JsonIgnore]
        public virtual ProtocolInstance ProtocolInstance
        {
            get; set;
        } = null;

        /// <summary>
        /// Starts as an empty list, so memberships can be added to a new Device without a null
        /// check.
        /// </summary>
        [JsonIgnore]
        public virtual ICollection<Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities.DeviceInDeviceGroup> DeviceInDeviceGroups
        {
            get; set;
        } = new List<ManagementServerEntities.DeviceInDeviceGroup>();

        /// <summary>
        /// The check is on the instance, not the adapter: a null or disconnected instance yields
        /// null even when the adapter has a name. With a connected instance it returns the
        /// adapter's Name, or null if the adapter itself is null.
        /// </summary>
        public static string GetProtocolAdapterName(ProtocolAdapter protocolAdapter, ProtocolInstance protocolInstance)
        {
            if(protocolInstance == null || !protocolInstance.IsConnected)
            {
                return null;
            }
            return protocolAdapter?.Name;
        }

        /// <summary>
        /// Returns null for a missing or disconnected instance, otherwise the instance's Name.
        /// </summary>
        public static string GetProtocolInstanceName(ProtocolInstance protocolInstance)
        {
            if(protocolInstance == null || !protocolInstance.IsConnected)
            {
                return null;
            }
            return protocolInstance?.Name;
        }

    }

}
