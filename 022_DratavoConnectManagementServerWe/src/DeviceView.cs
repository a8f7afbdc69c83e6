/*
 * Flattens a device entity and its related records into one JSON-serializable object for the web
 * API. The caller loads the device and its type, protocol adapter, instance and definition, along
 * with property views, group memberships, permissions, group paths and supported protocol names.
 * It passes all of them to the static builder, which forwards them to the protected constructor.
 * The constructor copies scalar fields from the device, derives group views and group names from
 * the memberships, asks the Device helpers for the adapter and instance names, and fills the type
 * fields only when a device type is given.
 */
using System;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using System.Collections.Generic;
using System.Linq;
namespace Dratavo.Connect.ManagementServer.WebEntities
{
    /// <summary>
    /// Read-model for one device; every public property has a setter, so an instance can also be
    /// filled by a serializer instead of the builder.
    /// </summary>
    public class DeviceView
    {
        /// <summary>
        /// Leaves every list null and every value at its default; a deserializer uses this and
        /// assigns the properties afterwards.
        /// </summary>
        public DeviceView()
        {
        }

        /// <summary>
        /// Public way to get a populated view from entities; it does no work of its own and passes
        /// all eleven arguments unchanged to the protected constructor.
        /// </summary>
        public static DeviceView BuildDeviceViewLazyLoadingVulnerable(IDevice device,
                                                DeviceType deviceType,
                                                ProtocolAdapter protocolAdapter,
                                                ProtocolInstance protocolInstance,
                                                ProtocolDefinition protocol,
                                                List<PropertyLiteView> properties,
                                                ICollection<ManagementServer.DataStructures.ManagementServerEntities.DeviceInDeviceGroup> deviceGroup,
                                                FunctionPermissions? normalActionPermissions,
                                                FunctionPermissions? certificateActionPermissions,
                                                List<string> paths,
                                                List<string> supportedProtocolNames)
        {
            return new DeviceView(device, deviceType, protocolAdapter, protocolInstance, protocol, properties, deviceGroup, normalActionPermissions, certificateActionPermissions, paths, supportedProtocolNames);
        }

        /// <summary>
        /// device and deviceGroup must be non-null because both are dereferenced unconditionally,
        /// while deviceType and protocol may be null. properties, paths and supportedProtocolNames
        /// are stored as the caller's own list objects, not copies, so later changes to those lists
        /// show in this view.
        /// </summary>
        protected DeviceView(IDevice device,
                                                DeviceType deviceType,
                                                ProtocolAdapter protocolAdapter,
                                                ProtocolInstance protocolInstance,
                                                ProtocolDefinition protocol,
                                                List<PropertyLiteView> properties,
                                                ICollection<ManagementServer.DataStructures.ManagementServerEntities.DeviceInDeviceGroup> deviceGroup,
                                                FunctionPermissions? normalActionPermissions,
                                                FunctionPermissions? certificateActionPermissions,
                                                List<string> paths,
                                                List<string> supportedProtocolNames)
        {
            Id = device.Id;
            Approved = device.Approved;
            Deleted = device.Deleted;
            DeviceGroupPaths = paths;
            // Each membership's DeviceGroup becomes a view built with a null second argument. The
            // views are then sorted by their GroupName with the default string comparer:
            // memberships in Zeta then Alpha give views Alpha, Zeta.
            DeviceGroupViews = deviceGroup
                .Select(x => DeviceGroupView.BuildDeviceGroupViewLazyLoadingVulnerable(x.DeviceGroup, null))
                .OrderBy(gr => gr.GroupName).ToList();
            // Names are built separately from the same memberships, so every item's DeviceGroup
            // must be non-null or this line throws. Duplicates are kept: two memberships in one
            // group give that name twice.
            DeviceGroupName = deviceGroup
                .Select(x => x.DeviceGroup.GroupName)
                .OrderBy(x => x).ToList();
            // Adapter and instance names come from static helpers on the Device entity, which get
            // the raw adapter and instance objects and decide how null is handled.
            ProtocolAdapterName = Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities.Device.GetProtocolAdapterName(protocolAdapter, protocolInstance);
            LastUpdate = device.LastUpdate;
            ApprovalDate = device.ApprovalDate;
            DiscoverDate = device.DiscoverDate;
            Name = device.Name;
            Description = device.Description;
            Properties = properties;
            // DeviceTypeId is read from the device, not from deviceType, so it is set even when
            // deviceType is null and the type-derived fields stay empty.
            DeviceTypeId = device.DeviceTypeId;
            Status = device.Status;
            ProtocolInstanceName = Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities.Device.GetProtocolInstanceName(protocolInstance);
            // ProtocolName and ActiveProtocol both take the definition's name, and both become
            // null when no definition is passed.
            ProtocolName = protocol?.Name;
            ActiveProtocol = protocol?.Name;
            SupportedProtocols = supportedProtocolNames;
            ActiveIpAddress = device.ActiveIpAddress;
            LastSeenTime = device.LastSeenTime;
            ConnectionStatus = device.ConnectionStatus;
            LastConnectionCheckTime = device.LastConnectionCheckTime;
            LastConnectionUpdateTime = device.LastConnectionUpdateTime;
            NormalActionPermissions = normalActionPermissions;
            CertificateActionPermissions = certificateActionPermissions;
            RemoteControlPaId = device.RemoteControlPaId;
            ComplianceStatus = device.ComplianceStatus;
            NewFirmwareAvailable = device.NewFirmwareAvailable;

            // Without a device type, DeviceTypeName, DeviceTypeInternalId, DeactivatedType and
            // RemoteControlCapability all stay null.
            if (deviceType != null)
            {
                DeviceTypeName = deviceType.Name;
                DeactivatedType = deviceType.Deactivated;
                DeviceTypeInternalId = deviceType.InternalId;
                RemoteControlCapability = deviceType.RemoteControlCapability;
            }
        }

        /// <summary>
        /// Each property pairs Newtonsoft's JsonProperty with System.Text.Json's JsonPropertyName
        /// under the same camelCase key. A rename must change both attributes, or the two
        /// serializers will write different shapes.
        /// </summary>
        [JsonProperty("id")]
        [JsonPropertyName("id")]
        public int Id { get; set; }

        [JsonProperty("approved")]
        [JsonPropertyName("approved")]
        public bool Approved { get; set; }

        [JsonProperty("deleted")]
        [JsonPropertyName("deleted")]
        public bool Deleted { get; set; }

        [JsonProperty("deviceGroupViews")]
        [JsonPropertyName("deviceGroupViews")]
        public List<DeviceGroupView> DeviceGroupViews { get; set; }

        [JsonProperty("deviceGroupName")]
        [JsonPropertyName("deviceGroupName")]
        public List<string> DeviceGroupName { get; set; }

        [JsonProperty("deviceGroupPaths")]
        [JsonPropertyName("deviceGroupPaths")]
        public List<string> DeviceGroupPaths { get; set; }

        [JsonProperty("deviceTypeName")]
        [JsonPropertyName("deviceTypeName")]
        public string DeviceTypeName { get; set; }

        [JsonProperty("deviceTypeInternalId")]
        [JsonPropertyName("deviceTypeInternalId")]
        public string DeviceTypeInternalId { get; set; }

        [JsonProperty("deviceTypeId")]
        [JsonPropertyName("deviceTypeId")]
        public int? DeviceTypeId { get; set; }

        [JsonProperty("protocolAdapterName")]
        [JsonPropertyName("protocolAdapterName")]
        public string ProtocolAdapterName { get; set; }

        [JsonProperty("approvalDate")]
        [JsonPropertyName("approvalDate")]
        public DateTimeOffset? ApprovalDate { get; set; }

        [JsonProperty("lastUpdate")]
        [JsonPropertyName("lastUpdate")]
        public DateTimeOffset? LastUpdate { get; set; }

        [JsonProperty("lastSeenTime")]
        [JsonPropertyName("lastSeenTime")]
        public DateTimeOffset? LastSeenTime { get; set; }

        /// <summary>
        /// Unlike the other timestamps DiscoverDate is not nullable, so its key always carries a
        /// concrete value.
        /// </summary>
        [JsonProperty("discoverDate")]
        [JsonPropertyName("discoverDate")]
        public DateTimeOffset DiscoverDate { get; set; }

        [JsonProperty("name")]
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        [JsonPropertyName("description")]
        public string Description { get; set; }

        [JsonProperty("properties")]
        [JsonPropertyName("properties")]
        public List<PropertyLiteView> Properties { get; set; }

        [JsonProperty("status")]
        [JsonPropertyName("status")]
        public DeviceStatus Status { get; set; }

        [JsonProperty("protocolInstanceName")]
        [JsonPropertyName("protocolInstanceName")]
        public string ProtocolInstanceName { get; set; }

        [JsonProperty("protocolName")]
        [JsonPropertyName("protocolName")]
        public string ProtocolName { get; set; }

        /// <summary>
        /// Null here means no device type was supplied, not that the type is active.
        /// </summary>
        [JsonProperty("deactivatedType")]
        [JsonPropertyName("deactivatedType")]
        public bool? DeactivatedType { get; set; }

        [JsonProperty("activeIpAddress")]
        [JsonPropertyName("activeIpAddress")]
        public string ActiveIpAddress { get; set; }

        [JsonProperty("activeProtocol")]
        [JsonPropertyName("activeProtocol")]
        public string ActiveProtocol { get; set; }

        [JsonProperty("supportedProtocols")]
        [JsonPropertyName("supportedProtocols")]
        public List<string> SupportedProtocols { get; set; }

        [JsonProperty("connectionStatus")]
        [JsonPropertyName("connectionStatus")]
        public ConnectionStatus ConnectionStatus { get; set; }

        [JsonProperty("lastConnectionCheckTime")]
        [JsonPropertyName("lastConnectionCheckTime")]
        public DateTimeOffset? LastConnectionCheckTime { get; set; }

        [JsonProperty("lastConnectionUpdateTime")]
        [JsonPropertyName("lastConnectionUpdateTime")]
        public DateTimeOffset? LastConnectionUpdateTime { get; set; }

        [JsonProperty("normalActionPermissions")]
        [JsonPropertyName("normalActionPermissions")]
        public FunctionPermissions? NormalActionPermissions { get; set; }

        [JsonProperty("certificateActionPermissions")]
        [JsonPropertyName("certificateActionPermissions")]
        public FunctionPermissions? CertificateActionPermissions { get; set; }

        [JsonProperty("remoteControlCapability")]
        [JsonPropertyName("remoteControlCapability")]
        public RemoteControlCapability? RemoteControlCapability { get; set; }

        [JsonProperty("remoteControlPaId")]
        [JsonPropertyName("remoteControlPaId")]
        public int? RemoteControlPaId { get; set; }

        [JsonProperty("complianceStatus")]
        [JsonPropertyName("complianceStatus")]
        public ComplianceStatus ComplianceStatus { get; set; }

        [JsonProperty("newFirmwareAvailable")]
        [JsonPropertyName("newFirmwareAvailable")]
        public bool NewFirmwareAvailable { get; set; }

        /// <summary>
        /// One-line summary for logs and debugging holding id, name, approval, deletion and status;
        /// all other properties are left out.
        /// </summary>
        public override string ToString()
            => $"{nameof(DeviceView)} Id={Id} Name={Name} Approved={Approved} Deleted={Deleted} Status={Status}";
    }
}
