using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dratavo.XTSocket.Iam.Model;
using IamType = Dratavo.XTSocket.Iam.Model.IAM;

namespace Dratavo.XTSocket.Iam.Core;

/// <summary>
/// Event dispatcher for IAM collectors.
/// Manages subscriptions and notifications of feature changes.
/// </summary>
internal class EventDispatcher
{
    private readonly ILogger<EventDispatcher> logger;

    /// <summary>
    /// Keyed by feature; each set holds the callbacks for that feature. The sets themselves are
    /// plain HashSets, so only the outer map is concurrent; all set access holds a lock on the map.
    /// </summary>
    private readonly ConcurrentDictionary<IamType, HashSet<Action<CollectorResult.Data>>> listeners = new();

    public EventDispatcher(ILogger<EventDispatcher>? logger = null)
    {
        this.logger = logger ?? NullLogger<EventDispatcher>.Instance;
    }

    /// <summary>
    /// Subscribe to a specific IAM feature
    /// </summary>
    public void Subscribe(IamType topic, Action<CollectorResult.Data> listener)
    {
        // First subscriber for a topic creates the set. The lock keeps this consistent with
        // Unsubscribe dropping an empty set.
        lock (listeners)
        {
            if (!listeners.TryGetValue(topic, out var subscribers))
            {
                subscribers = new HashSet<Action<CollectorResult.Data>>();
                listeners.TryAdd(topic, subscribers);
            }

            // HashSet ignores duplicates, so subscribing the same delegate twice leaves one entry.
            subscribers.Add(listener);
        }
    }

    /// <summary>
    /// Unsubscribe from a specific IAM feature
    /// </summary>
    public void Unsubscribe(IamType topic, Action<CollectorResult.Data> listener)
    {
        lock (listeners)
        {
            if (!listeners.TryGetValue(topic, out var subscribers))
            {
                logger.LogWarning("No listeners found for topic {Topic}", topic.GetKey());
                return;
            }

            // When the last listener is removed, the topic entry is dropped so Dispatch sees no
            // subscribers.
            subscribers.Remove(listener);
            if (subscribers.Count == 0)
            {
                listeners.TryRemove(topic, out _);
            }
        }
    }

    /// <summary>
    /// Dispatch feature data to all subscribers of that feature
    /// </summary>
    public void Dispatch(CollectorResult.Data data)
    {
        if (!listeners.TryGetValue(data.type, out var subscribers))
        {
            logger.LogDebug("No subscribers found for topic {Topic}", data.type.GetKey());
            return;
        }

        // Iterates a snapshot because a failing subscriber is removed from the same set inside the
        // loop.
        List<Action<CollectorResult.Data>> snapshot;
        lock (listeners)
        {
            snapshot = subscribers.ToList();
        }
        foreach (var subscriber in snapshot)
        {
            try
            {
                subscriber(data);
            }
            catch (Exception ex)
            {
                logger.LogDebug(ex, "An error occurred during event dispatching.");
                // A subscriber that throws is dropped for this topic and will get no further
                // events.
                Unsubscribe(data.type, subscriber);
            }
        }
    }

}
