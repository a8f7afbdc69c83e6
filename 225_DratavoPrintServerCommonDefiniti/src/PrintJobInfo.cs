/*
 * Holds the per-job data that travels in a print request: job id, priority, expiration time and
 * copy count.
 */
using System.Text.Json.Serialization;

namespace Dratavo.PrintServer.Common.Definitions;

public class PrintJobInfo
{
    [JsonPropertyName("jobId")]
    public required string JobId { get; set; }

    [JsonPropertyName("priority")]
    public int Priority { get; set; }

    [JsonPropertyName("expiration")]
    public DateTimeOffset Expiration { get; set; }

    [JsonPropertyName("numberOfCopies")]
    public int NumberOfCopies { get; set; }

    /// <summary>
    /// Interpolation formats Expiration with the current culture, so the same job can log
    /// differently on different machines.
    /// </summary>
    public override string ToString()
    {
        return $"PrintJobInfo<Id={this.JobId} Priority={this.Priority} Expiration={this.Expiration} NumberOfCopies={this.NumberOfCopies}>";
    }
}
