/*
 * Device data object that remembers which of its properties have been assigned. Every property
 * setter goes through Set, which stores the value and records the property's name, supplied by
 * CallerMemberName. IsModified lets other code in the assembly ask whether a property was
 * assigned, and ToString prints only the assigned properties by looking them up through
 * reflection. Nothing in the class clears the record, so it covers every assignment since
 * construction.
 */
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace Dratavo.Connect.ManagementServer.Cache;

public class SyntheticDTO
{
    int _id;
    string _name;
    string? _description;
    int? _deviceTypeId;
    int? _protocolAdapterId;
    int _protocolId;
    int? _protocolInstanceId;
    string _internalId;
    bool _approved;
    bool _deleted;
    bool _unenrolledManually;
    DateTimeOffset? _approvalDate;
    DateTimeOffset _discoverDate;
    DeviceStatus _status;
    string? _fingerprint;
    string? _activeIpAddress;
    DateTimeOffset? _lastSeenTime;
    ConnectionStatus _connectionStatus;
    DateTimeOffset? _lastConnectionCheckTime;
    ComplianceStatus _complianceStatus;
    int? _remoteControlPaId;
    bool? _newFirmwareAvailable;
    string? _activeProtocol;

    public int Id { get => _id; set => Set(ref _id, value); }
    public string Name { get => _name; set => Set(ref _name, value); }
    public string? Description { get => _description; set => Set(ref _description, value); }
    public int? DeviceTypeId { get => _deviceTypeId; set => Set(ref _deviceTypeId, value); }
    public int? ProtocolAdapterId { get => _protocolAdapterId; set => Set(ref _protocolAdapterId, value); }
    public int ProtocolId { get => _protocolId; set => Set(ref _protocolId, value); }
    public int? ProtocolInstanceId { get => _protocolInstanceId; set => Set(ref _protocolInstanceId, value); }
    public string InternalId { get => _internalId; set => Set(ref _internalId, value); }
    public bool Approved { get => _approved; set => Set(ref _approved, value); }
    public bool Deleted { get => _deleted; set => Set(ref _deleted, value); }
    public bool UnenrolledManually { get => _unenrolledManually; set => Set(ref _unenrolledManually, value); }
    public DateTimeOffset? ApprovalDate { get => _approvalDate; set => Set(ref _approvalDate, value); }
    public DateTimeOffset DiscoverDate { get => _discoverDate; set => Set(ref _discoverDate, value); }
    public DeviceStatus Status { get => _status; set => Set(ref _status, value); }
    public string? Fingerprint { get => _fingerprint; set => Set(ref _fingerprint, value); }
    public string? ActiveIpAddress { get => _activeIpAddress; set => Set(ref _activeIpAddress, value); }
    public DateTimeOffset? LastSeenTime { get => _lastSeenTime; set => Set(ref _lastSeenTime, value); }
    public ConnectionStatus ConnectionStatus { get => _connectionStatus; set => Set(ref _connectionStatus, value); }
    public DateTimeOffset? LastConnectionCheckTime { get => _lastConnectionCheckTime; set => Set(ref _lastConnectionCheckTime, value); }
    public ComplianceStatus ComplianceStatus { get => _complianceStatus; set => Set(ref _complianceStatus, value); }
    public int? RemoteControlPaId { get => _remoteControlPaId; set => Set(ref _remoteControlPaId, value); }
    public bool? NewFirmwareAvailable { get => _newFirmwareAvailable; set => Set(ref _newFirmwareAvailable, value); }
    public string? ActiveProtocol { get => _activeProtocol; set => Set(ref _activeProtocol, value); }

    /// <summary>
    /// Holds names, not values, so assigning the same property twice keeps a single entry.
    /// </summary>
    private readonly HashSet<string> _modifiedProperties = new();

    /// <summary>
    /// Marks the property even when the new value equals the old one, since nothing compares them.
    /// A direct call with no name argument records the calling member's name.
    /// </summary>
    protected void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
    {
        field = value;
        _modifiedProperties.Add(propertyName);
    }

    /// <summary>
    /// True only for properties assigned at least once since construction, whatever the value.
    /// </summary>
    internal bool IsModified(string propertyName) => _modifiedProperties.Contains(propertyName);

    public override string ToString()
    {
        var sb = new StringBuilder();

        // Output lines follow HashSet enumeration order, not declaration order.
        foreach (var propName in _modifiedProperties)
        {
            // Resolves the name on the runtime type; a recorded name that is not a public property
            // is skipped.
            var prop = GetType().GetProperty(propName);

            if (prop != null)
            {
                // A null value prints as null, for example Description: null.
                var value = prop.GetValue(this) ?? "null";

                sb.AppendLine($"{propName}: {value}");
            }
        }

        return sb.ToString();
    }
}
