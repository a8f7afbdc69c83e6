/*
 * Keeps webhook subscribers in a nested map keyed first by callback URL string and then by
 * protocol. The whole map is saved through the base persister's WriteAsync after each change and
 * read back in the background on construction. A callback URL holds at most one subscriber per
 * protocol, and removing its last one drops the URL entry. Concurrent dictionaries let requests
 * run alongside the background load.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Serilog;
using Dratavo.IoT.Common.LocalSettings;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Simulators.Common.GenericSim;
using static Dratavo.IoT.Simulators.GenericThermal.Models.Bodies;

namespace Dratavo.IoT.Simulators.GenericThermal.Helpers;

public class SubscriptionStore : ObjectPersister
{
    private ConcurrentDictionary<string, ConcurrentDictionary<Protocol, Subscriber>> subscriptionStore = new();

    public SubscriptionStore(string name) : base(GetPath(name), null, Log.ForContext<SubscriptionStore>().Wrap())
    {
        // Loading runs in the background, so calls made right after construction can see an empty
        // store; the later load is merged with whatever they added.
        Task.Run(ReadSubscribers);
    }

    public Subscriber? GetSubscriber(Uri callbackUrl, Protocol protocol)
    {
        // Keys are Uri.ToString() values, so only a URL with the same string form matches; returns
        // null when either the URL or the protocol is absent.
        return subscriptionStore.TryGetValue(callbackUrl.ToString(), out var protocolMap) && protocolMap.TryGetValue(protocol, out var subscriber) ? subscriber : null;
    }

    public List<Uri> GetCallbackUrls()
    {
        // Rebuilds a Uri from each stored key string.
        return subscriptionStore.Keys.Select(key => new Uri(key)).ToList();
    }

    public List<Subscriber> GetSubscribers()
    {
        return subscriptionStore.Values.SelectMany(protocolMap => protocolMap.Values).ToList();
    }

    public async Task<bool> RemoveSubscriber(Uri callbackUrl, Protocol protocol)
    {
        var callbackUrlString = callbackUrl.ToString();
        if (!subscriptionStore.TryGetValue(callbackUrlString, out var protocolMap))
        {
            return false;
        }

        // The store is written only when something was removed; a miss leaves the file untouched.
        var removed = protocolMap.TryRemove(protocol, out _);
        if (removed)
        {
            // Dropping an emptied protocol map keeps GetCallbackUrls from listing URLs that have
            // no subscribers.
            if (protocolMap.IsEmpty)
            {
                subscriptionStore.TryRemove(callbackUrlString, out _);
            }

            await WriteAsync(subscriptionStore).ConfigureAwait(false);
        }
        return removed;
    }

    public async Task<bool> RemoveSubscriber(string subscriberUuid)
    {
        if (string.IsNullOrEmpty(subscriberUuid))
        {
            return false;
        }

        // Stops at the first matching uuid, so at most one subscriber is removed and saved per
        // call.
        foreach (var (callbackUrl, protocolMap) in subscriptionStore)
        {
            var protocol = protocolMap
                .Where(p => p.Value.SubscriberUuid == subscriberUuid)
                .Select(p => (Protocol?)p.Key)
                .FirstOrDefault();

            // FirstOrDefault gives null when no uuid matches in this protocol map.
            if (protocol is { } match && protocolMap.TryRemove(match, out _))
            {
                if (protocolMap.IsEmpty)
                {
                    subscriptionStore.TryRemove(callbackUrl, out _);
                }
                await WriteAsync(subscriptionStore).ConfigureAwait(false);
                return true;
            }
        }
        return false;
    }

    public async Task<Subscriber> AddSubscriber(SubscribeBody subscriberBody)
    {
        var callbackUrl = subscriberBody.callbackUrl!.ToString();
        var protocolMap = subscriptionStore.GetOrAdd(callbackUrl, _ => new ConcurrentDictionary<Protocol, Subscriber>());

        if (!protocolMap.TryGetValue(subscriberBody.protocol, out var subscriber))
        {
            // A new uuid is made only when this URL and protocol have no subscriber yet; a repeat
            // add keeps the existing uuid and only replaces the access token.
            subscriber = new Subscriber { SubscriberUuid = Guid.NewGuid().ToString() };
        }

        subscriber.AccessToken = subscriberBody.accessToken;
        // The indexer stores the subscriber or replaces the one already held for this protocol.
        protocolMap[subscriberBody.protocol] = subscriber;

        await WriteAsync(subscriptionStore).ConfigureAwait(false);

        return subscriber;
    }

    private async Task<bool> ReadSubscribers()
    {
        // A null result, such as from a missing file, makes the method return false and leaves the
        // map unchanged.
        var jsonSubscribers = await ReadAsync<ConcurrentDictionary<string, ConcurrentDictionary<Protocol, Subscriber>>>().ConfigureAwait(false);
        if (jsonSubscribers != null)
        {
            // Loaded entries are merged into the current map without replacing entries added
            // meanwhile; a missing or unreadable file leaves the current map in place.
            foreach (var (callbackUrl, loadedMap) in jsonSubscribers)
            {
                var protocolMap = subscriptionStore.GetOrAdd(callbackUrl, _ => new ConcurrentDictionary<Protocol, Subscriber>());
                foreach (var (protocol, subscriber) in loadedMap)
                {
                    protocolMap.TryAdd(protocol, subscriber);
                }
            }
            return true;
        }
        return false;
    }

    private static string GetPath(string name)
    {
        // The file sits in the settings folder under the given name.
        var objectPath = Paths.GetPathSettings();
        return Path.Combine(objectPath, name);
    }
}
