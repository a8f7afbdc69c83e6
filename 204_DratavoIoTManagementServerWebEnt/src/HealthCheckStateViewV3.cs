/*
 * Builds the same JSON view of a HealthCheckState as HealthCheckStateViewV2, with identical
 * property names and converters. Here the sub-component list holds HealthCheckStateViewV3 objects
 * and is produced by the static HealthCheckStateMapper.MapSubComponents rather than an instance
 * method. The constructor copies the source's fields and nulls the status of disabled components.
 * HealthStatusViewV3 extends it with run and cluster data.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.HealthCheck;

namespace Dratavo.IoT.ManagementServer.WebEntities;

public class HealthCheckStateViewV3
{
    public HealthCheckStateViewV3()
    {
    }

    /// <summary>
    /// hcs must not be null, because the first line reads hcs.ComponentType and throws
    /// NullReferenceException on a null argument.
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
        // A disabled source yields a null status instead of its stored value. The property has no
        // null-ignore setting, so Newtonsoft still writes it as null by default.
        Status = !hcs.Disabled ? hcs.Status : (bool?)null;
        UpdateState = hcs.UpdateStatus;
        PaState = hcs.PaState;
        InstanceState = hcs.InstanceState;
        Timestamp = hcs.Timestamp;
        CheckingInProgress = hcs.CheckingInProgress;
        // The mapper's result is assigned as it is. With NullValueHandling.Ignore, a null result
        // leaves subComponentHealthStates out of Newtonsoft output.
        SubComponentHealthStates = HealthCheckStateMapper.MapSubComponents(hcs.SubComponentHealthStates);
    }

    [JsonPropertyName("componentType")]
    [JsonProperty("componentType")]
    [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter))]
    public ComponentType ComponentType { get; set; }

    [JsonPropertyName("componentId")]
    [JsonProperty("componentId", NullValueHandling = NullValueHandling.Ignore)]
    public string ComponentId { get; set; }

    [JsonPropertyName("name")]
    [JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
    public string Name { get; set; }

    [JsonPropertyName("status")]
    [JsonProperty("status")]
    public bool? Status { get; set; }

    [JsonPropertyName("address")]
    [JsonProperty("address", NullValueHandling = NullValueHandling.Ignore)]
    public string Address { get; set; }

    [JsonPropertyName("errorMessage")]
    [JsonProperty("errorMessage", NullValueHandling = NullValueHandling.Ignore)]
    public string ErrorMessage { get; set; }

    [JsonPropertyName("subComponentHealthStates")]
    [JsonProperty("subComponentHealthStates", NullValueHandling = NullValueHandling.Ignore)]
    public List<HealthCheckStateViewV3> SubComponentHealthStates { get; set; }

    /// <summary>
    /// This constructor never assigns this list, so it stays null unless other code sets it, and
    /// Newtonsoft then omits it.
    /// </summary>
    [JsonPropertyName("dependentComponentHealthStates")]
    [JsonProperty("dependentComponentHealthStates", NullValueHandling = NullValueHandling.Ignore)]
    public List<HealthCheckStateViewV3> DependentComponentHealthStates { get; set; }

    [JsonPropertyName("certificateList")]
    [JsonProperty("certificateList", NullValueHandling = NullValueHandling.Ignore)]
    public List<CertificateData> CertificateList { get; set; }

    /// <summary>
    /// A double cannot be null, so the ignore setting never drops it and zero is still written.
    /// </summary>
    [JsonPropertyName("memoryUsageInMb")]
    [JsonProperty("memoryUsageInMb", NullValueHandling = NullValueHandling.Ignore)]
    public double MemoryUsageInMb { get; set; }

    [JsonPropertyName("version")]
    [JsonProperty("version", NullValueHandling = NullValueHandling.Ignore)]
    public string Version { get; set; }

    [JsonPropertyName("updateState")]
    [JsonProperty("updateState", NullValueHandling = NullValueHandling.Ignore)]
    [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter))]
    public ProtocolAdapterUpdateStatus? UpdateState { get; set; }

    [JsonPropertyName("paState")]
    [JsonProperty("paState", NullValueHandling = NullValueHandling.Ignore)]
    [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter))]
    public ProtocolStatus? PaState { get; set; }

    [JsonPropertyName("instanceState")]
    [JsonProperty("instanceState", NullValueHandling = NullValueHandling.Ignore)]
    [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter))]
    public ProtocolInstanceState? InstanceState { get; set; }

    /// <summary>
    /// It keeps its creation time only when built by the parameterless constructor; the mapping
    /// constructor replaces it with the source timestamp.
    /// </summary>
    [JsonProperty("timestamp")]
    [JsonPropertyName("timestamp")]
    public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;

    [JsonProperty("checkingInProgress")]
    [JsonPropertyName("checkingInProgress")]
    public bool CheckingInProgress { get; set; }
}
