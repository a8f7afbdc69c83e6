using System.Text.Json.Serialization;

namespace Dratavo.Connect.Protocols.Stacks.Rest.Configurations;

/// <summary>
/// Parameters for bulk actions (REST)
/// </summary>
public class RestBulkActionSettings
{
    /// <summary>
    /// Gets or sets the maximum number of devices to include in a single bulk action REST
    /// get status request.
    /// </summary>
    /// <remarks>
    /// Update this value to adjust the batch size for bulk device status retrieval.
    /// </remarks>
    [JsonPropertyName("maxDevicesPerBatchRequest")]
    public int MaxDevicesPerBatchRequest { get; set; } = 1000;

    /// <summary>
    /// Gets or sets the maximum number of milliseconds to accumulate device status requests before
    /// triggering a batch operation.
    /// </summary>
    [JsonPropertyName("maxAccumulationTimePerBatchRequestMs")]
    public int MaxAccumulationTimePerBatchRequestMs { get; set; } = 1500;
}
