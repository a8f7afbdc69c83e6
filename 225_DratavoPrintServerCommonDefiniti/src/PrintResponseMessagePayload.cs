/*
 * Returns the result of a print request for one job and device, with a sequence number under seq
 * and an optional message.
 */
using System.Text.Json.Serialization;

namespace Dratavo.PrintServer.Common.Definitions;

public class PrintResponseMessagePayload
{
    [JsonPropertyName("seq")]
    public int TransactionSequenceNo { get; set; }

    [JsonPropertyName("resultCode")]
    public PrintResultCode ResultCode { get; set; }

    [JsonPropertyName("resultMessage")]
    public string? ResultMessage { get; set; }

    [JsonPropertyName("jobId")]
    public required string JobId { get; set; }

    [JsonPropertyName("deviceId")]
    public required string DeviceId { get; set; }
}
