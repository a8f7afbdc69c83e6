using System.Text.Json;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services.ClusterOrchestration;

/// <summary>
/// This class (with all its contentents) defines the messaging protocol between components of the management server cluster.
/// It is intended to ensure a backwards compatible messaging protocol.
/// Changes to this class are allowed as long as, for any instance of Earlier class, the Later version of the class 
/// correctly and completely assigns a value to each of its members, and, likewise, for any instance of Later class,
/// the Earlier version of the class correctly assigns a value to each of its members. 
/// (With "correctly and completely assigns" referring to how Json serialization and deserialization works with 
/// each version of the class.)
/// For example, it is permissible (and even encouraged) to make all members (properties and fields) nullable, because
/// an Earlier (no nullable members) version would read a value for the member as it is needed (or ignore the value,
/// if it not needed).
/// </summary>
internal class OrchestrationMessage202501
{
    // Only a subset of all properties (possibly from multiple contracts) will
    // be set, depending on the messaging scenario.
    // === Only set for message types that reference multiple Cluster Nodes. Trunk/branch messages.
    // === Only set for message types that reference one specific Cluster Node. Leaf/point to point messages.
    // NB: we have to 'carry' these over if we dump and regenerate leaf members.
    public uint? Id { get; set; }
    /// <summary>
    /// Set on replies to the Id of the message being answered; requests leave it null.
    /// </summary>
    public uint? ResponseForId { get; set; }
    public OrchestrationMessageTypeId TypeId { get; set; }

    public string? SenderId { get; set; }
    // === MonitoringIntervalUpdateMessage
    // === MonitoringIntervalResetMessage
    // === HealthCheckProposeChangeMessage
    // === HealthCheckResetMessage
    public int? PeriodSec
    {
        // Values below one second are outside the allowed range; nothing in this class rejects
        // them.
        get; set; // min is one second
    }

    // === MonitoringPeriodReportMessage
    public DateTimeOffset? HealthCheckLastCompletionTime
    {
        get; set;
    }

    public DateTimeOffset? HealthCheckLastStartTime
    {
        get; set;
    }

    public HealthCheckRunStatus? HealthCheckRunStatus
    {
        get;
        set;
    }
    // === AppSettingUpdateMessage
    public Dictionary<string, string>? AppSettingOverrides
    {
        // Each value must itself be valid JSON text, so a plain string value needs its own quotes,
        // for example "\"abc\"".
        get; set; // value is a json string
    }

    public bool? AppSettingIgnoreErrors
    {
        get; set;
    }

    public AppSettingOverridesValidationResult? AppSettingOverridesResult
    {
        get; set;
    }

    public string? ErrorInfo
    {
        get; set;
    }

    public static byte[] Serialize(OrchestrationMessage202501 message)
    {
        // Serializes with default options, so property names go out exactly as declared; renaming
        // a property breaks exchange with nodes on the other version.
        return JsonSerializer.SerializeToUtf8Bytes(message);
    }

    public static OrchestrationMessage202501 Deserialize(byte[] data)
    {
        // The result is forced non-null, but input consisting of the JSON literal null would still
        // yield null here; malformed JSON throws JsonException.
        return JsonSerializer.Deserialize<OrchestrationMessage202501>(data.AsSpan())!;
    }

    public override string ToString()
    {
        // Missing ids print as 0, so an unset Id cannot be told apart from an id of zero in logs.
        return $"Id = {Id.GetValueOrDefault()}, ResponseForId = {ResponseForId.GetValueOrDefault()}, TypeId = {TypeId}, SenderId = {SenderId}";
    }
}
