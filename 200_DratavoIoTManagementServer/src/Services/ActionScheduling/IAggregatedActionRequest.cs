namespace Dratavo.IoT.ManagementServer.Services.ActionScheduling
{
    /// <summary>
    /// Action request that can be processed by queue with aggregation
    /// </summary>
    public interface IAggregatedActionRequest<out TKey> : IActionRequest
    {
        /// <summary>
        /// Will aggregate action requests with equal keys into bunches (<see cref="IEnumerable{T}"/>)
        /// </summary>
        TKey AggregationKey { get; }
    }
}
