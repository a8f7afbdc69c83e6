using System.Text.Json.Serialization;
using Dratavo.Connect.Common.Settings;

namespace Dratavo.Connect.ManagementServer.DataStructures.Settings;

/// <summary>
/// Truncation settings of one database table group in DatabaseTruncationConfig (declared nowhere
/// else; written from its callers, which read it as an IDbTruncationConfig).
/// </summary>
public class TruncationSettings : IDbTruncationConfig
{
    [JsonPropertyName("enabled")]
    public bool Enabled { get; set; }

    [JsonPropertyName("timeValue")]
    public int TimeValue { get; set; }

    [JsonPropertyName("timeUnit")]
    public TimeUnit TimeUnit { get; set; }

    [JsonPropertyName("sizeInGb")]
    public double SizeInGb { get; set; }

    [JsonPropertyName("archive")]
    public bool Archive { get; set; }
}
