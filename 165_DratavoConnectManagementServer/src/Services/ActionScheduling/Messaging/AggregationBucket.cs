/*
 * Base for a keyed group of aggregated action requests, where subclasses define how items are
 * stored through Put, ActionRequests and Empty. The bucket tracks its age only after
 * LinkActionScheduler supplies a shared stopwatch and records the time it was linked, and that
 * call also stores the handler that processes the bucket.
 */
using System.Diagnostics;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling.Messaging;

public abstract class AggregationBucket<TKey, TItem>
{
    #region members
    protected Func<AggregationBucket<TKey, TItem>, Func<int, ActionResultContext>, Task> bucketProcessHandler;

    private Stopwatch? ageTracker;
    private long birthOffset;
    #endregion members

    #region properties
    public abstract bool Empty { get; }
    public TKey Key { get; }
    /// <summary>
    /// An unlinked bucket reports long.MaxValue, so it looks older than any linked one; a bucket
    /// linked at 1000 ms and read at 1250 ms reports 250.
    /// </summary>
    public long AgeMs => ageTracker is null ? long.MaxValue : ageTracker.ElapsedMilliseconds - birthOffset;
    public abstract IEnumerable<ActionRequestBase> ActionRequests { get; }
    #endregion properties

    #region constructors
    public AggregationBucket(TKey key)
    {
        Key = key;
    }
    #endregion constructors

    #region methods
    public void LinkActionScheduler(
        Stopwatch ageTracker,
        Func<AggregationBucket<TKey, TItem>, Func<int, ActionResultContext>, Task> bucketProcessHandler)
    {
        this.ageTracker = ageTracker;
        // The age is measured from this moment rather than from when the stopwatch started, so a
        // shared stopwatch can serve many buckets.
        this.birthOffset = this.ageTracker.ElapsedMilliseconds;
        this.bucketProcessHandler = bucketProcessHandler;
    }

    public override string ToString()
    {
        var firstRequest = ActionRequests?.FirstOrDefault();
        // Count shows -1 when ActionRequests is null, and the type and title come from the first
        // request only.
        return $"Key: {Key}, Count: {ActionRequests?.Count() ?? -1}, RequestTypeId: {firstRequest?.RequestTypeId}, Title: {firstRequest?.Title}";
    }

    /// <summary>
    /// The bucket queue reads the returned value as the bucket's item count after the add and
    /// compares it with its size limit.
    /// </summary>
    public abstract int Put(TItem newItem);
    #endregion methods
}
