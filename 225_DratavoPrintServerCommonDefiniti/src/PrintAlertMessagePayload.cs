/*
 * Reports a print outcome for one job and device, as PrintResponseMessagePayload does, plus an
 * optional artifact with its name and SHA-256 hash.
 */
using System.Text.Json.Serialization;

namespace Dratavo.PrintServer.Common.Definitions;

public class PrintAlertMessagePayload
{
    [JsonPropertyName("seq")]
    public int TransactionSequenceNo { get; set; }

    [JsonPropertyName("resultCode")]
    public PrintResultCode ResultCode { get; set; }

    [JsonPropertyName("resultMessage")]
    public string? ResultMessage { get; set; }

    /// <summary>
    /// The three artifact fields are each nullable and nothing here ties them together, so readers
    /// must check each one on its own.
    /// </summary>
    [JsonPropertyName("artifact")]
    public string? Artifact { get; set; }
    [JsonPropertyName("artifactName")]
    public string? ArtifactName { get; set; }
    [JsonPropertyName("artifactSha256Hash")]
    public string? ArtifactSha256Hash { get; set; }

    [JsonPropertyName("jobId")]
    public required string JobId { get; set; }

    [JsonPropertyName("deviceId")]
    public required string DeviceId { get; set; }
}
