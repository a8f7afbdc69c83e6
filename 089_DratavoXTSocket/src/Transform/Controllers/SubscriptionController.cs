/*
 * Tracks the event topics that connected consumers subscribe to and starts or stops events on the
 * feature as the combined set changes. Subscribe keeps only the keys that some plugin lists as a
 * topic with DType 50 and appends them to the consumer's list. Unsubscribe clears that list. Under
 * one lock, both methods take the union of all subscriptions before and after the change, and
 * ProcessSubscription compares the two, so StartEvent receives only keys that are newly wanted and
 * StopEvent only keys that no consumer holds any longer.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Logging;
using Dratavo.XTSocket.Ipc.Models;
using Dratavo.XTSocket.Transform.Interfaces;


namespace Dratavo.XTSocket.Transform.Controllers
{
    internal class SubscriptionController : ISubscriptionController
    {
        private IConsumersDictionary consumers;
        private XtsApplication xtsApp;
        private IFeature feature;
        private readonly ILogger<SubscriptionController> logger;
        private readonly object subscriptionLock = new object();

        public SubscriptionController(IConsumersDictionary consumers, XtsApplication xtsApp, IFeature iFeature, ILogger<SubscriptionController>? logger = null)
        {
            this.consumers = consumers;
            this.xtsApp = xtsApp;
            feature = iFeature;
            this.logger = logger ?? NullLogger<SubscriptionController>.Instance;
        }

        public void Subscribe(string connectionId, List<string> subscriptions)
        {
            logger.LogDebug("Subscribe");
            // Filtering reads only the plugin list, so it runs before the lock is taken.
            var eventKeys = GetEventKeys(subscriptions);

            lock (subscriptionLock)
            {
                // The snapshot, the change and the second snapshot happen under one lock, so two
                // concurrent calls cannot both see the same key as new and start it twice.
                var oldSubscribedFeatures = GetSubscribedFeatures().ToList();

                var consumer = consumers.GetByConnectionId(connectionId);
                // An unknown connection id changes nothing. A duplicate key is appended again, but
                // the union still counts it once.
                consumer?.subscriptions.AddRange(eventKeys);

                ProcessSubscription(oldSubscribedFeatures, GetSubscribedFeatures().ToList());
            }
        }
        public void Unsubscribe(string connectionId)
        {
            logger.LogDebug("Unsubscribe");
            lock (subscriptionLock)
            {
                var oldSubscribedFeatures = GetSubscribedFeatures().ToList();

                // All of this consumer's keys are removed, and a key stops only if no other
                // consumer still holds it.
                consumers.GetByConnectionId(connectionId)?.subscriptions.Clear();

                ProcessSubscription(oldSubscribedFeatures, GetSubscribedFeatures().ToList());
            }
        }
        public HashSet<string> GetSubscribedFeatures()
        {
            var subscribedFeatures = new HashSet<string>();

            // Union over every consumer, where the HashSet collapses duplicates across consumers.
            foreach (var subscriptionKey in consumers.GetAll().SelectMany(consumer => consumer.Value.subscriptions))
            {
                subscribedFeatures.Add(subscriptionKey);
            }

            return subscribedFeatures;
        }
        private List<string> GetEventKeys(List<string> subscriptions)
        {
            List<string> eventKeys = new List<string>();

            foreach (var key in subscriptions)
            {
                foreach (var plugin in xtsApp.Plugins)
                {
                    // A key is kept once when any plugin has a topic with that key and DType 50,
                    // and break prevents later plugins from adding it again. Example:
                    // subscriptions [a, b] where only a is such a topic yields [a]. Repeated keys
                    // in the input stay repeated.
                    if (plugin.Topics.Any(topic => topic.Key == key && topic.DType == 50))
                    {
                        eventKeys.Add(key);
                        break;
                    }
                }
            }

            return eventKeys;
        }
        private void ProcessSubscription(List<string> oldSubscribedFeatures, List<string> newSubscribedFeatures)
        {
            // Example: old {a} and new {a, b} starts only [b]. If old is {a, b} and new is {b},
            // only [a] stops. Empty differences skip the call, so the feature is never called with
            // an empty list.
            var featuresToStart = newSubscribedFeatures.Where(feature => !oldSubscribedFeatures.Contains(feature)).ToList();
            if (featuresToStart.Count > 0)
            {
                feature.StartEvent(featuresToStart);
            }

            var featuresToStop = oldSubscribedFeatures.Where(feature => !newSubscribedFeatures.Contains(feature)).ToList();
            if (featuresToStop.Count > 0)
            {
                feature.StopEvent(featuresToStop);
            }
        }

    }

}
