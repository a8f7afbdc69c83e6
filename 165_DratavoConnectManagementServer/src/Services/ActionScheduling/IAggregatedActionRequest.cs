/*
 * Adds an aggregation key to a request; TKey is covariant (out).
 */
namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling;

public interface IAggregatedActionRequest<out TKey> : IActionRequest
{
    TKey AggregationKey { get; }
}
