/*
 * Immutable settings record read from camel-case JSON keys, where any key missing from the JSON
 * keeps the default shown here, for example 128 for maxBatchSize or one minute for window.
 */
using System;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Common.RateLimiting;

public record RateLimitedBufferOptions()
{
    [JsonPropertyName("name")]
    public string Name { get; init; } = "DefaultRateLimitedBuffer";

    [JsonPropertyName("maxBatchSize")]
    public int MaxBatchSize { get; init; } = 128;

    [JsonPropertyName("permitLimit")]
    public int PermitLimit { get; init; } = 5;

    [JsonPropertyName("window")]
    public TimeSpan Window { get; init; } = TimeSpan.FromMinutes(1);

    [JsonPropertyName("isEnabled")]
    public bool IsEnabled { get; init; } = true;
}
