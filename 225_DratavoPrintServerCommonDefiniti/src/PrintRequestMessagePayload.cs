/*
 * Bundles the label, job data and target printers of one print request. JobId reads through Job on
 * every call and is left out of the JSON.
 */
using System.Text.Json.Serialization;

namespace Dratavo.PrintServer.Common.Definitions;

public class PrintRequestMessagePayload
{
    [JsonPropertyName("label")]
    public required PrintLabel Label { get; set; }

    [property: JsonPropertyName("job")]
    public required PrintJobInfo Job { get; set; }

    [property: JsonPropertyName("printer")]
    public required PrintersInfo Printer { get; set; }

    [JsonIgnore]
    public string JobId => this.Job.JobId;
}
