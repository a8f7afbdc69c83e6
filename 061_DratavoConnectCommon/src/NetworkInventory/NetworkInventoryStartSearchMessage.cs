/*
 * JSON shape of a start-search request. Its property names match the keys in
 * NetworkInventoryConstants, and the numeric settings are nullable so that an absent field stays
 * null.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Common.NetworkInventory;

public class NetworkInventoryStartSearchMessage
{
    [JsonPropertyName("InputRange")]
    public string InputRange { get; set; }
    
    [JsonPropertyName("TotalTimeout")]
    public int? TotalTimeout { get; set; }

    [JsonPropertyName("TimeoutPerPing")]
    public int? TimeoutPerPing { get; set; }

    [JsonPropertyName("NumberOfParallelPings")]
    public int? NumberOfParallelPings { get; set; }

    [JsonPropertyName("SearchId")]
    public string SearchId { get; set; }
}
