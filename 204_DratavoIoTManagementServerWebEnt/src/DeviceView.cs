/*
 * Builds the JSON view of one device from an IDevice plus its device type, protocol adapter,
 * protocol instance, protocol definition, group memberships, property views and permission sets,
 * all loaded by the caller. Callers go through the static factory, which forwards every argument
 * unchanged to the protected constructor. The constructor does the copying and derives the group
 * views, sorted group names and protocol labels. Every property carries matching Newtonsoft.Json
 * and System.Text.Json names so both serializers produce the same fields, and ToString gives a
 * one-line summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.WebEntities;
public class DeviceView
{
    /// <summary>
    /// Leaves every list null, so code handling a deserialized or hand-built view cannot assume
    /// DeviceGroupViews, DeviceGroupName or Properties exist.
    /// </summary>
    public DeviceView()
    {
    }

    /// <summary>
    /// This factory is the only public way to build a populated view, and it adds no logic of its
    /// own, so any change to the mapping belongs in the protected constructor. Named arguments keep
    /// all eleven parameters matched to the constructor's parameters even if their order changes.
    /// </summary>
    public static DeviceView BuildDeviceViewLazyLoadingVulnerable(
    IDevice device,
    DeviceType deviceType,
    ProtocolAdapter protocolAdapter,
    ProtocolInstance protocolInstance,
    ProtocolDefinition protocol,
    List<PropertyLiteView> properties,
    ICollection<DataStructures.ManagementServerEntities.DeviceInDeviceGroup> deviceGroup,
    FunctionPermissions? normalActionPermissions,
    FunctionPermissions? certificateActionPermissions,
    List<string> paths,
    List<string> supportedProtocolNames)
    {
        return new DeviceView(device: device, deviceType: deviceType, protocolAdapter: protocolAdapter, protocolInstance: protocolInstance, protocol: protocol, properties: properties, deviceGroup: deviceGroup,
        normalActionPermissions: normalActionPermissions, certificateActionPermissions: certificateActionPermissions, paths: paths, supportedProtocolNames: supportedProtocolNames);
    }

    /// <summary>
    /// Requires a non-null device and deviceGroup, and each membership's DeviceGroup must be
    /// loaded, because all of these are dereferenced without checks. deviceType and protocol may be
    /// null; a null value leaves the type-derived fields and protocol names null.
    /// </summary>
    protected DeviceView(
        IDevice device,
        DeviceType deviceType,
        ProtocolAdapter protocolAdapter,
        ProtocolInstance protocolInstance,
        ProtocolDefinition protocol,
        List<PropertyLiteView> properties,
        ICollection<DataStructures.ManagementServerEntities.DeviceInDeviceGroup> deviceGroup,
        FunctionPermissions? normalActionPermissions,
        FunctionPermissions? certificateActionPermissions,
        List<string> paths,
        List<string> supportedProtocolNames)
    {
        Id = device.Id;
        Approved = device.Approved;
        Deleted = device.Deleted;

        // Assigns the caller's list reference, so later changes to that list show through this
        // view.
        DeviceGroupPaths = paths;

        // Each membership becomes a DeviceGroupView built with null as the second argument, and
        // the views are sorted by GroupName. OrderBy is stable, so groups with equal names keep
        // their input order.
        DeviceGroupViews = deviceGroup.Select(x => DeviceGroupView.BuildDeviceGroupViewLazyLoadingVulnerable(x.DeviceGroup, null))
            .OrderBy(gr => gr.GroupName).ToList();

        // Names come straight from each membership's DeviceGroup and are sorted separately from
        // the views, with duplicates kept; memberships for "Lab" and "Floor1" give ["Floor1",
        // "Lab"].
        DeviceGroupName = deviceGroup.Select(x => x.DeviceGroup.GroupName).OrderBy(x => x).ToList();
        // The adapter label comes from a helper on the Device entity that receives both the
        // adapter and the instance.
        ProtocolAdapterName = DataStructures.SystemComponentEntities.Device.GetProtocolAdapterName(protocolAdapter, protocolInstance);

        LastUpdate = device.LastUpdate;
        ApprovalDate = device.ApprovalDate;
        DiscoverDate = device.DiscoverDate;
        Name = device.Name;
        Description = device.Description;
        // Stored by reference like the paths, so the caller's list and this view share the same
        // items.
        Properties = properties;
        DeviceTypeId = device.DeviceTypeId;
        Status = device.Status;

        ProtocolInstanceName = DataStructures.SystemComponentEntities.Device.GetProtocolInstanceName(protocolInstance);
        // The null-conditional turns a missing protocol definition into null, and ProtocolName and
        // ActiveProtocol always receive the same value.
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

        // Without a device type, DeviceTypeName, DeactivatedType, DeviceTypeInternalId and
        // RemoteControlCapability stay null. DeviceTypeId still comes from the device, so a view
        // can carry a type id with no type name.
        if (deviceType != null)
        {
            DeviceTypeName = deviceType.Name;
            DeactivatedType = deviceType.Deactivated;
            DeviceTypeInternalId = deviceType.InternalId;
            RemoteControlCapability = deviceType.RemoteControlCapability;
        }
    }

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
    public DataStructures.SystemComponentEntities.DeviceStatus Status { get; set; }

    [JsonProperty("protocolInstanceName")]
    [JsonPropertyName("protocolInstanceName")]
    public string ProtocolInstanceName { get; set; }

    [JsonProperty("protocolName")]
    [JsonPropertyName("protocolName")]
    public string ProtocolName { get; set; }

    /// <summary>
    /// Nullable so that the absence of a device type (null) can be told apart from an active type
    /// (false).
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
    public DataStructures.SystemComponentEntities.RemoteControlCapability? RemoteControlCapability { get; set; }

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
    /// Prints only id, name, approval, deletion and status, leaving out collections and timestamps;
    /// a null Name prints as empty text.
    /// </summary>
    public override string ToString()
    {
        return $"{nameof(DeviceView)} Id={Id} Name={Name} Approved={Approved} Deleted={Deleted} Status={Status}";
    }
}
