using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures.Settings;

/// <summary>
/// Stored setting (TransactionTimeoutConfig / MetatransactionTimeoutConfig): the timeout transactions use and the
/// largest value the server accepts for it.
/// </summary>
public class TransactionTimeoutConfig
{
    [JsonPropertyName("timeoutValueInMs")]
    public int TimeoutValueInMs { get; set; }

    [JsonPropertyName("maximumValueInMs")]
    public int MaximumValueInMs { get; set; }
}
