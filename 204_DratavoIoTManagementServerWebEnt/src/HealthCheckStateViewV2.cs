/*
 * Turns a HealthCheckState into a view that serializes under the same names with both
 * Newtonsoft.Json and System.Text.Json. The constructor copies the source fields and gives
 * disabled components a null status. It then passes the children to MapSubComponents, which calls
 * the constructor again for each child, so the whole tree is converted recursively. Instance and
 * ClusterPlugin children are not listed as sub-components. Instead they are nested as dependents
 * under an earlier sibling that has the same ComponentId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.HealthCheck;

namespace Dratavo.IoT.ManagementServer.WebEntities;

public class HealthCheckStateViewV2
{
    public HealthCheckStateViewV2()
    {
    }

    public HealthCheckStateViewV2(HealthCheckState hcs)
    {
        ComponentType = hcs.ComponentType;
        ComponentId = hcs.ComponentId;
        Name = hcs.Name;
        Address = hcs.Address;
        ErrorMessage = hcs.ErrorMessage;
        CertificateList = hcs.CertificateList;
        MemoryUsageInMb = hcs.MemoryUsageInMb;
        Version = hcs.Version;
        // A disabled component gets null instead of its stored value, which sets it apart from any
        // component reporting true or false.
        Status = !hcs.Disabled ? hcs.Status : (bool?)null;
        UpdateState = hcs.UpdateStatus;
        PaState = hcs.PaState;
        InstanceState = hcs.InstanceState;
        Timestamp = hcs.Timestamp;
        CheckingInProgress = hcs.CheckingInProgress;
        // Recursion stops at the leaves because MapSubComponents returns null for a null or empty
        // list.
        SubComponentHealthStates = MapSubComponents(hcs.SubComponentHealthStates);
    }

    private List<HealthCheckStateViewV2> MapSubComponents(List<HealthCheckState> subComponents)
    {
        // Returning null rather than an empty list lets Newtonsoft leave subComponentHealthStates
        // out through NullValueHandling.Ignore.
        if (subComponents == null || subComponents.Count == 0)
        {
            return null;
        }

        var mappedSubComponents = new List<HealthCheckStateViewV2>();

        foreach (var subComponent in subComponents)
        {
            // Order matters: an Instance or ClusterPlugin child only attaches to a sibling added
            // earlier in this loop. Example: [A (other type, id 7), B (Instance, id 7)] gives one
            // entry A with B among its dependents. In the reverse order, B finds no match and
            // appears nowhere in the result.
            switch (subComponent.ComponentType)
            {
                case ComponentType.Instance:
                case ComponentType.ClusterPlugin:
                    // Matching uses ComponentId alone. With several earlier matches the first one
                    // wins, and two null ids also match.
                    var parentComponent = mappedSubComponents.FirstOrDefault(x => x.ComponentId == subComponent.ComponentId);
                    if (parentComponent != null)
                    {
                        var mappedSubComponent = new HealthCheckStateViewV2(subComponent);
                        // A dependent's status is cleared even when its source is enabled.
                        mappedSubComponent.Status = null;
                        // The list is created on first use, so entries without dependents keep a
                        // null list that Newtonsoft leaves out.
                        parentComponent.DependentComponentHealthStates ??= [];
                        parentComponent.DependentComponentHealthStates.Add(mappedSubComponent);
                    }

                    break;
                // Any other type becomes a sub-component entry, and its constructor maps its own
                // children.
                default:
                    mappedSubComponents.Add(new HealthCheckStateViewV2(subComponent));
                    break;
            }
        }

        return mappedSubComponents;
    }

    /// <summary>
    /// The converters here and on the state properties below make both serializers write enum names
    /// rather than numbers.
    /// </summary>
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

    /// <summary>
    /// This property has no null-ignore setting, so Newtonsoft writes a null status by default
    /// instead of dropping it.
    /// </summary>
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
    public List<HealthCheckStateViewV2> SubComponentHealthStates { get; set; }

    [JsonPropertyName("dependentComponentHealthStates")]
    [JsonProperty("dependentComponentHealthStates", NullValueHandling = NullValueHandling.Ignore)]
    public List<HealthCheckStateViewV2> DependentComponentHealthStates { get; set; }

    [JsonPropertyName("certificateList")]
    [JsonProperty("certificateList", NullValueHandling = NullValueHandling.Ignore)]
    public List<CertificateData> CertificateList { get; set; }

    /// <summary>
    /// A double is never null, so the ignore setting never applies and zero is still written.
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
    /// The initializer only survives the parameterless constructor; the mapping constructor
    /// overwrites it with the source's timestamp.
    /// </summary>
    [JsonProperty("timestamp")]
    [JsonPropertyName("timestamp")]
    public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;

    [JsonProperty("checkingInProgress")]
    [JsonPropertyName("checkingInProgress")]
    public bool CheckingInProgress { get; set; }
}
