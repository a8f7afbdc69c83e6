/*
 * Builds the same JSON view as HealthCheckStateViewV2, with identical property names and
 * converters, but types children and dependents as HealthCheckStateViewV3. The constructor copies
 * the source fields the same way. Sub-component conversion is handed to
 * HealthCheckStateMapper.MapSubComponents instead of a private method, so the rules for grouping
 * children are decided in that mapper. The attributes let System.Text.Json and Newtonsoft.Json
 * produce the same camelCase document.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json.Converters;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.HealthCheck;

#nullable disable

namespace Dratavo.Connect.ManagementServer.WebEntities;

public class HealthCheckStateViewV3
{
    /// <summary>
    /// Kept by the parameterless constructor. The mapping constructor replaces it with the source
    /// state's timestamp.
    /// </summary>
    [JsonPropertyName("timestamp")]
    [Newtonsoft.Json.JsonProperty("timestamp")]
    public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;

    public HealthCheckStateViewV3() { }

    /// <summary>
    /// hcs must not be null, since every field is read from it directly. The sub-component list is
    /// converted last, after the scalar fields.
    /// </summary>
    public HealthCheckStateViewV3(HealthCheckState hcs)
    {
        ComponentType = hcs.ComponentType;
        ComponentId = hcs.ComponentId;
        Name = hcs.Name;
        Address = hcs.Address;
        ErrorMessage = hcs.ErrorMessage;
        CertificateList = hcs.CertificateList;
        MemoryUsageInMb = hcs.MemoryUsageInMb;
        Version = hcs.Version;
        // A disabled component gets a null status. Newtonsoft still writes "status": null, because
        // this property has no null-ignore setting.
        Status = hcs.Disabled ? null : hcs.Status;
        UpdateState = hcs.UpdateStatus;
        PaState = hcs.PaState;
        InstanceState = hcs.InstanceState;
        Timestamp = hcs.Timestamp;
        CheckingInProgress = hcs.CheckingInProgress;

        // The mapper's result is assigned as is, so whether an empty source gives null or an empty
        // list is decided in the mapper.
        SubComponentHealthStates = HealthCheckStateMapper.MapSubComponents(hcs.SubComponentHealthStates);
    }

    /// <summary>
    /// Written as the enum name by both serializers.
    /// </summary>
    [JsonPropertyName("componentType")]
    [Newtonsoft.Json.JsonProperty("componentType")]
    [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter))]
    public ComponentType ComponentType { get; set; }

    [JsonPropertyName("componentId")]
    [Newtonsoft.Json.JsonProperty("componentId", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    public string ComponentId { get; set; }

    [JsonPropertyName("name")]
    [Newtonsoft.Json.JsonProperty("name", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    public string Name { get; set; }

    /// <summary>
    /// Nullable so that a disabled component can report no status at all.
    /// </summary>
    [JsonPropertyName("status")]
    [Newtonsoft.Json.JsonProperty("status")]
    public bool? Status { get; set; }

    [JsonPropertyName("address")]
    [Newtonsoft.Json.JsonProperty("address", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    public string Address { get; set; }

    [JsonPropertyName("errorMessage")]
    [Newtonsoft.Json.JsonProperty("errorMessage", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    public string ErrorMessage { get; set; }

    [JsonPropertyName("subComponentHealthStates")]
    [Newtonsoft.Json.JsonProperty("subComponentHealthStates", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    public List<HealthCheckStateViewV3> SubComponentHealthStates { get; set; }

    /// <summary>
    /// The constructor never sets this list. It stays null, and is then omitted by Newtonsoft,
    /// unless other code assigns it.
    /// </summary>
    [JsonPropertyName("dependentComponentHealthStates")]
    [Newtonsoft.Json.JsonProperty("dependentComponentHealthStates",
        NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    public List<HealthCheckStateViewV3> DependentComponentHealthStates { get; set; }

    [JsonPropertyName("certificateList")]
    [Newtonsoft.Json.JsonProperty("certificateList", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    public List<CertificateData> CertificateList { get; set; }

    /// <summary>
    /// Always written, as 0 when unset, because a double cannot be null and the null-ignore setting
    /// has no effect.
    /// </summary>
    [JsonPropertyName("memoryUsageInMb")]
    [Newtonsoft.Json.JsonProperty("memoryUsageInMb", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    public double MemoryUsageInMb { get; set; }

    [JsonPropertyName("version")]
    [Newtonsoft.Json.JsonProperty("version", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    public string Version { get; set; }

    [JsonPropertyName("updateState")]
    [Newtonsoft.Json.JsonProperty("updateState", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter))]
    public ProtocolAdapterUpdateStatus? UpdateState { get; set; }

    [JsonPropertyName("paState")]
    [Newtonsoft.Json.JsonProperty("paState", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter))]
    public ProtocolStatus? PaState { get; set; }

    [JsonPropertyName("instanceState")]
    [Newtonsoft.Json.JsonProperty("instanceState", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter))]
    public ProtocolInstanceState? InstanceState { get; set; }

    /// <summary>
    /// Always written, since a bool cannot be null.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("checkingInProgress")]
    [JsonPropertyName("checkingInProgress")]
    public bool CheckingInProgress { get; set; }
}
