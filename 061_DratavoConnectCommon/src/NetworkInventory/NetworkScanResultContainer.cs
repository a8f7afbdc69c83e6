/*
 * Groups scan results under the search id that produced them, keyed by a string the producer
 * chooses.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Common.NetworkInventory;

public class NetworkScanResultContainer
{
    [JsonPropertyName("searchId")]
    public string SearchId { get; set; }

    [JsonPropertyName("networkScanResults")]
    public Dictionary<string, NetworkScanResult> NetworkScanResults { get; set; }
}
