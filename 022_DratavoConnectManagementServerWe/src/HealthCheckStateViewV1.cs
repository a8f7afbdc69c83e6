namespace Dratavo.Connect.ManagementServer.WebEntities;

using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.HealthCheck;

/// <summary>
/// Health-check state entity v1.
/// </summary>
public class HealthCheckStateViewV1
{
    /// <summary>
    /// Initializes a new instance of the <see cref="HealthCheckStateViewV1"/> class.
    /// </summary>
    public HealthCheckStateViewV1()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="HealthCheckStateViewV1"/> class.
    /// </summary>
    /// <param name="hcs">The health-check state.</param>
    public HealthCheckStateViewV1(HealthCheckState hcs)
    {
        // hcs must not be null; it is read without a check.
        ComponentType = hcs.ComponentType;
        ComponentId = hcs.ComponentId;
        Name = hcs.Name;
        Status = hcs.Status;
        Address = hcs.Address;
        ErrorMessage = hcs.ErrorMessage;
        // The certificate list is shared with the source rather than copied.
        CertificateList = hcs.CertificateList;
        MemoryUsageInMb = hcs.MemoryUsageInMb;
        Version = hcs.Version;
        UpdateStatus = hcs.UpdateStatus;
        Timestamp = hcs.Timestamp;
        CheckingInProgress = hcs.CheckingInProgress;

        // An empty child list is left null, so it is omitted from Newtonsoft output rather than
        // sent as an empty array.
        if (hcs.SubComponentHealthStates != null && hcs.SubComponentHealthStates.Count > 0)
        {
            // Children are mapped recursively to any depth.
            this.SubComponentHealthStates = hcs.SubComponentHealthStates.Select(x => new HealthCheckStateViewV1(x)).ToList();
        }
    }

    /// <summary>
    /// Gets or sets the type of the component.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("componentType")]
    [JsonProperty("componentType")]
    [JsonConverter(typeof(StringEnumConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public ComponentType ComponentType { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the component.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("componentId")]
    [JsonProperty("componentId", NullValueHandling = NullValueHandling.Ignore)]
    public string? ComponentId { get; set; }

    /// <summary>
    /// Gets or sets the name of the component.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("name")]
    [JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
    public string? Name { get; set; }

    /// <summary>
    /// Gets or sets the status of the component. True for healthy, false if unhealthy.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("status")]
    [JsonProperty("status")]
    public bool Status { get; set; }

    /// <summary>
    /// Gets or sets the address of the component.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("address")]
    [JsonProperty("address", NullValueHandling = NullValueHandling.Ignore)]
    public string? Address { get; set; }

    /// <summary>
    /// Gets or sets the health-check error message.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("errorMessage")]
    [JsonProperty("errorMessage", NullValueHandling = NullValueHandling.Ignore)]
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Gets or sets the list of subcomponents' health states.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("subComponentHealthStates")]
    [JsonProperty("subComponentHealthStates", NullValueHandling = NullValueHandling.Ignore)]
    public List<HealthCheckStateViewV1>? SubComponentHealthStates { get; set; }

    /// <summary>
    /// Gets or sets the list of certificates used by the component.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("certificateList")]
    [JsonProperty("certificateList", NullValueHandling = NullValueHandling.Ignore)]
    public List<CertificateData>? CertificateList { get; set; }

    /// <summary>
    /// Gets or sets the memory usage of the component.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("memoryUsageInMb")]
    [JsonProperty("memoryUsageInMb", NullValueHandling = NullValueHandling.Ignore)]
    public double MemoryUsageInMb { get; set; }

    /// <summary>
    /// Gets or sets the version of the component.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("version")]
    [JsonProperty("version", NullValueHandling = NullValueHandling.Ignore)]
    public string? Version { get; set; }

    /// <summary>
    /// Gets or sets the update status.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("updateStatus")]
    [JsonProperty("updateStatus", NullValueHandling = NullValueHandling.Ignore)]
    public ProtocolAdapterUpdateStatus? UpdateStatus { get; set; }

    /// <summary>
    /// Defaults to construction time, so an instance built without a source still has a time; the
    /// mapping constructor then overwrites it with the source's.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("timestamp")]
    [JsonProperty("timestamp")]
    public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// Gets or sets a value indicating whether gets or sets the flag if the health-check request is still processing result from subcomponents.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("checkingInProgress")]
    [JsonProperty("checkingInProgress")]
    public bool CheckingInProgress { get; set; }
}
