/*
 * Holds the action ids and field names used by network inventory start and stop requests and their
 * results. StartSearchId and StopSearchId share one key. RangeDelimiters lists the characters that
 * split an input range, here only a comma.
 */
namespace Dratavo.Connect.Common.NetworkInventory;

public static class NetworkInventoryConstants
{
    public const string StartSearchActionId = "GetConnectNetworkInventory";
    public const string StopSearchActionId = "StopConnectNetworkInventory";
    public static readonly string StartSearchInputRange = "InputRange";
    public static readonly string StartTotalTimeout = "TotalTimeout";
    public static readonly string StartTimeoutPerPing = "TimeoutPerPing";
    public static readonly string StartSearchId = "SearchId";
    public static readonly string StartNumberOfParallelPings = "NumberOfParallelPings";
    public static readonly string StopSearchId = "SearchId";
    public static readonly string SearchResult = "ConnectNetworkInventory";
    public static readonly string PaIsBusyErrorMessage = "NetworkInventorySearchInProgress";
    public static readonly char[] RangeDelimiters = { ',' };
}
