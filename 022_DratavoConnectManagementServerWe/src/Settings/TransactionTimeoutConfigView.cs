/*
 * Copies the stored transaction timeout settings, two millisecond counts, into a JSON view with
 * matching names for both serializers.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

using ConfigModel = Dratavo.Connect.ManagementServer.DataStructures.Settings.TransactionTimeoutConfig;

namespace Dratavo.Connect.ManagementServer.WebEntities.Settings;

public class TransactionTimeoutConfigView
{
    public TransactionTimeoutConfigView()
    {
    }

    /// <summary>
    /// Values are copied without checks; as int milliseconds, each can reach at most 2147483647 ms,
    /// about 24.8 days.
    /// </summary>
    public TransactionTimeoutConfigView(ConfigModel transactionTimeoutConfig)
    {
        TimeoutValueInMs = transactionTimeoutConfig.TimeoutValueInMs;
        MaximumValueInMs = transactionTimeoutConfig.MaximumValueInMs;
    }

    [JsonProperty("timeoutValueInMs"), JsonPropertyName("timeoutValueInMs")]
    public int TimeoutValueInMs { get; set; }

    [JsonProperty("maximumValueInMs"), JsonPropertyName("maximumValueInMs")]
    public int MaximumValueInMs { get; set; }
}
