// Stands in for Prism 5's Microsoft.Practices.Prism.PubSubEvents (package Prism.PubSubEvents): the event aggregator the pages subscribe through.
namespace Microsoft.Practices.Prism.PubSubEvents
{
    using System;
    using System.Collections.Generic;

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public abstract class EventBase
    {
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        private readonly List<Action<TPayload>> _subscribers = new List<Action<TPayload>>();

        public void Subscribe(Action<TPayload> action)
        {
            lock (_subscribers)
            {
                // Held strongly here; Prism holds subscribers weakly by default.
                _subscribers.Add(action);
            }
        }

        public void Publish(TPayload payload)
        {
            Action<TPayload>[] subscribers;
            lock (_subscribers)
            {
                subscribers = _subscribers.ToArray();
            }

            foreach (var subscriber in subscribers)
            {
                subscriber(payload);
            }
        }
    }
}
