using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Serilog;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Simulators.Common.GenericSim;
using Dratavo.Connect.Simulators.GenericThermal.Models.Bodies;

namespace Dratavo.Connect.Simulators.GenericThermal.Helpers{
    /// <summary>
    /// Keeps subscribers keyed first by callback URL string, then by Protocol, so each URL has at
    /// most one subscriber per protocol. The ObjectPersister base persists the store to a file
    /// named by the constructor argument under the settings path. Every successful change rewrites
    /// the whole map through WriteAsync. The constructor starts loading the file without awaiting
    /// it, so calls made right after construction can see an empty or partial store. Removing a
    /// URL's last protocol also removes the URL key, so no empty inner maps remain.
    /// </summary>
    public class SubscriptionStore : ObjectPersister
    {
        /// <summary>
        /// The outer key is Uri.ToString(), so adding, looking up and removing all depend on the
        /// same Uri producing the same string.
        /// </summary>
        private ConcurrentDictionary<string, ConcurrentDictionary<Protocol, Subscriber>> subscriptionStore = new ConcurrentDictionary<string, ConcurrentDictionary<Protocol, Subscriber>>();

        public SubscriptionStore(string name) : base(GetPath(name), null, Serilog.Log.ForContext<SubscriptionStore>().Wrap())
        {
            // The load runs on the thread pool unawaited. Its bool result, and any exception it
            // throws, are not observed here.
            _ = Task.Run(ReadSubscribers);
        }
        
        /// <summary>
        /// Returns null when either the URL or the protocol is absent.
        /// </summary>
        public Subscriber GetSubscriber(Uri callbackUrl, Protocol protocol)
        {
            if (!subscriptionStore.TryGetValue(callbackUrl.ToString(), out var innerDict) ||
                !innerDict.TryGetValue(protocol, out var subscriber))
            {
                return null;
            }

            return subscriber;
        }
        
        /// <summary>
        /// Each stored key string is parsed back into a new Uri.
        /// </summary>
        public List<Uri> GetCallbackUrls() => subscriptionStore.Keys.Select(key => new Uri(key)).ToList();
        public List<Subscriber> GetSubscribers() => subscriptionStore.Values
            .SelectMany(protocolMap => protocolMap.Values)
            .ToList();

        /// <summary>
        /// Returns false when the URL or the protocol is absent. The file is written only when
        /// something was actually removed.
        /// </summary>
        public async Task<bool> RemoveSubscriber(Uri callbackUrl, Protocol protocol)
        {
            var url = callbackUrl.ToString();

            if (!subscriptionStore.TryGetValue(url, out var innerDict))
            {
                return false;
            }

            var removed = innerDict.TryRemove(protocol, out _);

            if (removed)
            {
                // Clean up empty callbackUrl entry
                if (innerDict.IsEmpty)
                {
                    subscriptionStore.TryRemove(url, out _);
                }

                await base.WriteAsync(subscriptionStore).ConfigureAwait(false);
            }

            return removed;
        }
        
        /// <summary>
        /// Scans every URL for the first subscriber with this uuid and removes only that one. A
        /// null or empty uuid returns false without scanning.
        /// </summary>
        public async Task<bool> RemoveSubscriber(string subscriberUuid)
        {
            if (string.IsNullOrEmpty(subscriberUuid))
            {
                return false;
            }

            foreach (var entry in subscriptionStore)
            {
                var callbackUrl = entry.Key;
                var protocolMap = entry.Value;

                var protocolToRemove = protocolMap
                    .Where(p => p.Value.SubscriberUuid == subscriberUuid)
                    .Select(p => (Protocol?)p.Key)
                    .FirstOrDefault();

                // Null when no uuid matches; the default (0) would be bt, a real protocol.
                if (protocolToRemove is not { } match)
                    continue;

                // TryRemove can fail if another thread removed the entry first. In that case the
                // scan moves on to the next URL.
                if (protocolMap.TryRemove(match, out _))
                {
                    // Clean up empty callbackUrl key
                    if (protocolMap.IsEmpty)
                    {
                        subscriptionStore.TryRemove(callbackUrl, out _);
                    }

                    await base.WriteAsync(subscriptionStore).ConfigureAwait(false);
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Upsert: for an existing URL and protocol pair, the subscriber keeps its uuid and only
        /// the access token is replaced. Subscribing twice with the same URL and protocol therefore
        /// returns the same uuid. A new protocol under the same URL gets a fresh uuid.
        /// </summary>
        public async Task<Subscriber> AddSubscriber(SubscribeBody subscriberBody)
        {
            var url = subscriberBody.callbackUrl.ToString();
            var innerDict = subscriptionStore.GetOrAdd(url, _ => new ConcurrentDictionary<Protocol, Subscriber>());

            if (!innerDict.TryGetValue(subscriberBody.protocol, out var subscriber))
            {
                subscriber = new Subscriber
                {
                    SubscriberUuid = Guid.NewGuid().ToString()
                };
            }

            subscriber.AccessToken = subscriberBody.accessToken;
            innerDict[subscriberBody.protocol] = subscriber; // update if exists
            await base.WriteAsync(subscriptionStore).ConfigureAwait(false);
            return subscriber;
        }


        /// <summary>
        /// Returns false and leaves the store unchanged when the read yields null.
        /// </summary>
        private async Task<bool> ReadSubscribers()
        {
            var storeFromFile = await base.ReadAsync<ConcurrentDictionary<string, ConcurrentDictionary<Protocol, Subscriber>>>().ConfigureAwait(false);

            if (storeFromFile != null)
            {
                // Merged in, so subscribers added while the file was read are kept.
                foreach (var (callbackUrl, loadedMap) in storeFromFile)
                {
                    var innerDict = subscriptionStore.GetOrAdd(callbackUrl, _ => new ConcurrentDictionary<Protocol, Subscriber>());
                    foreach (var (protocol, subscriber) in loadedMap)
                    {
                        // TryAdd leaves an entry already present in memory in place, so a
                        // subscriber added or updated during the read wins over the file's copy.
                        innerDict.TryAdd(protocol, subscriber);
                    }
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// The file lives in the settings directory under the name given to the constructor.
        /// </summary>
        private static string GetPath(string name) => Path.Combine(Paths.GetPathSettings(), name);
    }
}
