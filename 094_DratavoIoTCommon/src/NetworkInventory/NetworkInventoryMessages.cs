/*
 * Gathers the string keys for starting and stopping a network inventory search, and a message type
 * that carries the start parameters under those same key names. Because every property is
 * nullable, a key missing from incoming JSON leaves that property null instead of failing.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Common.NetworkInventory;

public static class NetworkInventoryConstants
{
    /// <summary>
    /// These are const, so their values are compiled into any assembly that references them, and
    /// changing them means rebuilding those callers.
    /// </summary>
    public const string StartSearchActionId = "GetConnectNetworkInventory";
    public const string StopSearchActionId = "StopConnectNetworkInventory";

    public static readonly string StartSearchInputRange = "InputRange";
    public static readonly string StartTotalTimeout = "TotalTimeout";
    public static readonly string StartTimeoutPerPing = "TimeoutPerPing";
    public static readonly string StartSearchId = "SearchId";
    public static readonly string StartNumberOfParallelPings = "NumberOfParallelPings";

    /// <summary>
    /// This key has the same text as StartSearchId, so start and stop messages name the search
    /// under one key.
    /// </summary>
    public static readonly string StopSearchId = "SearchId";

    public static readonly string SearchResult = "ConnectNetworkInventory";

    public static readonly string PaIsBusyErrorMessage = "NetworkInventorySearchInProgress";

    public static readonly char[] RangeDelimiters = [','];
}

/// <summary>
/// Each JsonPropertyName here matches a Start* constant above, so the constants and this type read
/// the same payload keys.
/// </summary>
public class NetworkInventoryStartSearchMessage
{
    [JsonPropertyName("InputRange")]
    public string? InputRange { get; set; }

    [JsonPropertyName("TotalTimeout")]
    public int? TotalTimeout { get; set; }

    [JsonPropertyName("TimeoutPerPing")]
    public int? TimeoutPerPing { get; set; }

    [JsonPropertyName("NumberOfParallelPings")]
    public int? NumberOfParallelPings { get; set; }

    [JsonPropertyName("SearchId")]
    public string? SearchId { get; set; }
}
