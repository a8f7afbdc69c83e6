/*
 * Converts a HealthCheckState tree into a JSON view whose camelCase names and string enums are
 * declared for both System.Text.Json and Newtonsoft.Json. The mapping constructor copies the
 * scalar fields, hides the status of disabled components, and then calls MapSubComponents.
 * MapSubComponents calls the constructor again for each child, so the whole tree is converted
 * depth-first. While it walks the children, it takes out entries of the two semantic component
 * types and attaches them as dependents of an earlier child with the same ComponentId.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json.Converters;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.HealthCheck;

#nullable disable

namespace Dratavo.Connect.ManagementServer.WebEntities;

public class HealthCheckStateViewV2
{
    /// <summary>
    /// The parameterless constructor keeps this default, so a deserialized object with no
    /// "timestamp" holds the time it was built; the mapping constructor overwrites it with the
    /// source's timestamp.
    /// </summary>
    [JsonPropertyName("timestamp")]
    [Newtonsoft.Json.JsonProperty("timestamp")]
    public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;

    public HealthCheckStateViewV2() { }

    /// <summary>
    /// hcs must not be null, since its fields are read at once. Sub-components are converted last,
    /// after every scalar field has been copied.
    /// </summary>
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
        // A disabled component reports a null status instead of its last value; "status" has no
        // null-ignore setting, so Newtonsoft still writes it as null.
        Status = hcs.Disabled ? null : hcs.Status;
        UpdateState = hcs.UpdateStatus;
        PaState = hcs.PaState;
        InstanceState = hcs.InstanceState;
        Timestamp = hcs.Timestamp;
        CheckingInProgress = hcs.CheckingInProgress;

        SubComponentHealthStates = MapSubComponents(hcs.SubComponentHealthStates);
    }

    /// <summary>
    /// Null or empty input returns null rather than an empty list, so Newtonsoft omits
    /// "subComponentHealthStates" instead of writing [].
    /// </summary>
    private List<HealthCheckStateViewV2> MapSubComponents(List<HealthCheckState> subComponents)
    {
        if (subComponents == null || subComponents.Count == 0)
        {
            return null;
        }

        var result = new List<HealthCheckStateViewV2>();

        foreach (var subComponent in subComponents)
        {
            // Entries of these two types never become direct children; they can only be attached
            // as dependents of a child that was already mapped.
            if (subComponent.ComponentType == ComponentType.SemanticConnect
                || subComponent.ComponentType == ComponentType.SemanticParserEngine)
            {
                // Only result is searched, and result holds only the other types, so the match
                // must come earlier in the input; otherwise the entry is dropped. Example: [A id
                // "x", SemanticConnect id "x", SemanticParserEngine id "y"] yields [A with one
                // dependent], and the "y" entry is lost.
                var matchingView = result.FirstOrDefault(x =>
                    x.ComponentId == subComponent.ComponentId);
                if (matchingView != null)
                {
                    var v3Dependent = new HealthCheckStateViewV2(subComponent);
                    // Dependents always show a null status, whatever the source's Status or
                    // Disabled values.
                    v3Dependent.Status = null;
                    // The list is created only when the first dependent arrives, so a child with
                    // no dependents keeps null and Newtonsoft omits the property.
                    matchingView.DependentComponentHealthStates ??= [];
                    matchingView.DependentComponentHealthStates.Add(v3Dependent);
                }
            }
            else
            {
                result.Add(new HealthCheckStateViewV2(subComponent));
            }
        }

        return result;
    }

    /// <summary>
    /// Both serializers write this enum as its name, not its number.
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
    public List<HealthCheckStateViewV2> SubComponentHealthStates { get; set; }

    [JsonPropertyName("dependentComponentHealthStates")]
    [Newtonsoft.Json.JsonProperty("dependentComponentHealthStates",
     NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    public List<HealthCheckStateViewV2> DependentComponentHealthStates { get; set; }

    [JsonPropertyName("certificateList")]
    [Newtonsoft.Json.JsonProperty("certificateList", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    public List<CertificateData> CertificateList { get; set; }

    /// <summary>
    /// A non-nullable double is never null, so the null-ignore setting never applies; the value is
    /// always written, as 0 when unset.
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
    /// Always written, true or false, since a bool cannot be null.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("checkingInProgress")]
    [JsonPropertyName("checkingInProgress")]
    public bool CheckingInProgress { get; set; }
}
