/*
 * Version-one JSON view of a component health-check state. It is built by copying fields from a
 * HealthCheckState and recursing into nested states, so the view mirrors the source tree. Both
 * JSON libraries use the same key names. Under Newtonsoft, null reference fields are left out, and
 * both libraries write the component type as its enum name.
 */
using Dratavo.IoT.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Text.Json.Serialization;
using Dratavo.IoT.Common.HealthCheck;

// ReSharper disable InconsistentNaming

namespace Dratavo.IoT.ManagementServer.WebEntities;

public class HealthCheckStateViewV1
{
    public HealthCheckStateViewV1() { }

    /// <summary>
    /// Values are copied one for one. CertificateList is assigned by reference, so the view and the
    /// source share the same list object.
    /// </summary>
    public HealthCheckStateViewV1(HealthCheckState hcs)
    {
        ComponentType = hcs.ComponentType;
        ComponentId = hcs.ComponentId;
        Name = hcs.Name;
        Status = hcs.Status;
        Address = hcs.Address;
        ErrorMessage = hcs.ErrorMessage;
        CertificateList = hcs.CertificateList;
        MemoryUsageInMb = hcs.MemoryUsageInMb;
        Version = hcs.Version;
        UpdateStatus = hcs.UpdateStatus;
        Timestamp = hcs.Timestamp;
        CheckingInProgress = hcs.CheckingInProgress;

        // Only a non-null, non-empty child list is mapped. Otherwise SubComponentHealthStates
        // stays null, which Newtonsoft then omits.
        if (hcs.SubComponentHealthStates is { Count: > 0 })
        {
            // Each child goes through this same constructor, so the whole subtree is converted
            // depth first into new view objects.
            SubComponentHealthStates = [.. hcs.SubComponentHealthStates.Select(x => new HealthCheckStateViewV1(x))];
        }
    }

    /// <summary>
    /// The initializer gives a fresh UTC time to views made with the parameterless constructor. The
    /// copying constructor overwrites it with the source's value.
    /// </summary>
    [JsonPropertyName("timestamp")]
    [JsonProperty("timestamp")]
    public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;


    /// <summary>
    /// Both converter attributes make the enum serialize as its name rather than its number, so the
    /// two serializers agree.
    /// </summary>
    [JsonPropertyName("componentType")]
    [JsonProperty("componentType")]
    [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter))]
    public ComponentType ComponentType { get; set; }

    /// <summary>
    /// NullValueHandling only affects Newtonsoft; the System.Text.Json attribute carries no such
    /// setting.
    /// </summary>
    [JsonPropertyName("componentId")]
    [JsonProperty("componentId", NullValueHandling = NullValueHandling.Ignore)]
    public string ComponentId { get; set; }

    [JsonPropertyName("name")]
    [JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
    public string Name { get; set; }

    [JsonPropertyName("status")]
    [JsonProperty("status")]
    public bool Status { get; set; }
    
    [JsonPropertyName("address")]
    [JsonProperty("address", NullValueHandling = NullValueHandling.Ignore)]
    public string Address { get; set; }
    
    [JsonPropertyName("errorMessage")]
    [JsonProperty("errorMessage", NullValueHandling = NullValueHandling.Ignore)]
    public string ErrorMessage { get; set; }
    
    [JsonPropertyName("subComponentHealthStates")]
    [JsonProperty("subComponentHealthStates", NullValueHandling = NullValueHandling.Ignore)]
    public List<HealthCheckStateViewV1> SubComponentHealthStates { get; set; }
    
    [JsonPropertyName("certificateList")]
    [JsonProperty("certificateList", NullValueHandling = NullValueHandling.Ignore)]
    public List<CertificateData> CertificateList { get; set; }
    
    [JsonPropertyName("memoryUsageInMb")]
    [JsonProperty("memoryUsageInMb", NullValueHandling = NullValueHandling.Ignore)]
    public double MemoryUsageInMb { get; set; }
    
    [JsonPropertyName("version")]
    [JsonProperty("version", NullValueHandling = NullValueHandling.Ignore)]
    public string Version { get; set; }
    
    /// <summary>
    /// The type is nullable, so a state without an update status drops this key under Newtonsoft.
    /// </summary>
    [JsonPropertyName("updateStatus")]
    [JsonProperty("updateStatus", NullValueHandling = NullValueHandling.Ignore)]
    public ProtocolAdapterUpdateStatus? UpdateStatus { get; set; }

    [JsonProperty("checkingInProgress")]
    [JsonPropertyName("checkingInProgress")]
    public bool CheckingInProgress { get; set; }
}
