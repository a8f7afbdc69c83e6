/*
 * Supplies the keyed request and bucket types that group messaging action requests by an
 * aggregation key, each bucket keeping its requests in arrival order.
 */
using System.Collections.Generic;
using Dratavo.Connect.ManagementServer.Services.ActionScheduling;
using Dratavo.Connect.ManagementServer.Services.ActionScheduling.Messaging;
using Dratavo.Connect.Common.RateLimiting;
using Dratavo.Connect.ManagementServer.Services.Actions;

namespace Dratavo.Connect.ManagementServer.Services.Messaging;

public abstract class MessagingActionRequest<TKey> :
    ActionRequestBase,
    IAggregatedActionRequest<TKey>
{
    /// <summary>
    /// Set once in the constructor and never changed afterwards.
    /// </summary>
    public TKey AggregationKey { get; private set; }

    public MessagingActionRequest(TKey aggregationKey, ActionResultCallback callback)
        : base(callback)
    {
        AggregationKey = aggregationKey;
    }
}

public class MessagingBucket<TKey, TItem> : AggregationBucket<TKey, TItem> where TItem : ActionRequestBase
{
    private LinkedList<TItem> items;

    public override bool Empty => items.Count == 0;
    public override IEnumerable<TItem> ActionRequests => items;
    public IEnumerable<TItem> Items => items;

    /// <summary>
    /// A bucket is created with its first item, so it starts with a count of one.
    /// </summary>
    public MessagingBucket(TKey key, TItem item)
        : base(key)
    {
        items = new LinkedList<TItem>();
        items.AddLast(item);
    }

    /// <summary>
    /// Appends at the end and returns the new count, e.g. 2 after the first Put.
    /// </summary>
    public override int Put(TItem newItem)
    {
        items.AddLast(newItem);
        return items.Count;
    }
}
