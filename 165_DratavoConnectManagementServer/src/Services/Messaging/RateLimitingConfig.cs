using System.Text.Json.Serialization;
using Dratavo.Connect.Common.RateLimiting;

namespace Dratavo.Connect.ManagementServer.Services.Messaging;

/// <summary>
/// The "RateLimitingConfig" setting: the rate limit of each messaging channel.
/// </summary>
public class RateLimitingConfig
{
    [JsonPropertyName("email")]
    public RateLimitedBufferOptions? Email { get; set; }

    [JsonPropertyName("sms")]
    public RateLimitedBufferOptions? Sms { get; set; }

    [JsonPropertyName("slack")]
    public RateLimitedBufferOptions? Slack { get; set; }
}
