namespace Dratavo.IoT.ManagementServer.Services.ActionScheduling.Messaging;

/// <summary>
///     Defines pre-processing result for the <see cref="AggregatedActionsQueue{TKey,TBucketItem}" />
/// </summary>
/// <param name="ParentQueue">Target queue reference for the enqueue</param>
/// <param name="CanBeProcessed">Indicates whether specified <see cref="Actions.ActionRequestBase" /> aggregated or not</param>
/// <param name="ActionRequest">Action Request that has already been aggregated</param>
/// <param name="enqueueHandler">Enqueue handler which will be called to enqueue action request in the corresponding queue</param>
/// <typeparam name="TKey">Aggregation key type</typeparam>
/// <typeparam name="TBucketItem">Bucket items type</typeparam>
public record struct AggregatedPreProcessingResult<TKey, TBucketItem>(
    IContainersQueue ParentQueue,
    bool CanBeProcessed,
    TBucketItem ActionRequest,
    Func<TBucketItem, Task> enqueueHandler) : IPreProcessingResult where TBucketItem : IAggregatedActionRequest<TKey>
{
    /// <summary>
    ///     Enqueues action request to the specified <see cref="IContainersQueue" />
    /// </summary>
    public async Task EnqueueAsync()
    {
        // When CanBeProcessed is false the request is dropped silently: the handler is never
        // called and the returned task completes without enqueuing anything.
        if (CanBeProcessed)
        {
            await enqueueHandler(ActionRequest);
        }
    }

    public override string ToString()
    {
        // ParentQueue is dereferenced without a check, so a default-constructed struct throws here.
        return $"Queue: {ParentQueue.QueueId}, CanBeProcessed: {CanBeProcessed}, AggregationKey: {(ActionRequest is null ? null : (object)ActionRequest.AggregationKey)}";
    }
}
