/*
 * Finds devices on the local network over Bonjour/mDNS and returns one DiscoveryDevice per
 * responding IP address. When no service types are given, it first browses the network for five
 * seconds to learn which types exist, then resolves those types for the requested time. Responses
 * are merged by IP, and BonjourKnownServices fills in vendor metadata. A process-wide semaphore
 * lets only one search run at a time, and a second caller gets an empty list instead of waiting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Utilities.NetworkLocator.Onvif.Models;
using Zeroconf;

namespace Dratavo.Connect.Protocols.Utilities.NetworkLocator.Bonjour;

public static class BonjourDiscoverer
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType);
    private static readonly TimeSpan BrowseDomainTime = TimeSpan.FromSeconds(5);
    private static readonly SemaphoreSlim syncObj = new(1, 1);

    public static async Task<List<DiscoveryDevice>> DiscoverServicesAsync(int timeoutSeconds, IList<string>? serviceTypes = null,
                                                                          CancellationToken cancellationToken = default)
    {
        // A zero timeout makes this a non-blocking check. Because the semaphore is static, it also
        // rejects calls coming from different scanner instances.
        if (!await syncObj.WaitAsync(0, cancellationToken))
        {
            Log.Info("Another Bonjour search is already in progress");
            return [];
        }

        try
        {
            if (serviceTypes == null || serviceTypes.Count == 0) //If service type is not set, get all available services in the network
            {
                var options = new BrowseDomainsOptions
                {
                    ScanTime = BrowseDomainTime
                };
                Log.Debug($"Scanning {BrowseDomainTime.Seconds} seconds for all services on network");
                var domains = await ZeroconfResolver.BrowseDomainsAsync(options, cancellationToken: cancellationToken);
                // Each key of the browse result is a service type name, and those names become the
                // types to resolve.
                serviceTypes = domains.Select(x => x.Key).ToList();
            }

            // This can only be true after the browse above found nothing, since a caller-supplied
            // list reaches here non-empty.
            if (serviceTypes.Count == 0)
            {
                Log.Info("No services available on the network. Nothing to scan.");
                return [];
            }

            Log.Debug($"Scanning {timeoutSeconds} seconds for the following services: {string.Join(',',serviceTypes)}");

            // The two trailing arguments are Zeroconf's retry count and the delay in milliseconds
            // between retries.
            var responses = await ZeroconfResolver.ResolveAsync(serviceTypes, TimeSpan.FromSeconds(timeoutSeconds),
                                                                2, 2000, cancellationToken: cancellationToken);

            var deviceByIp = new Dictionary<string, DiscoveryDevice>();

            foreach (var zeroconfDevice in responses)
            {
                var ip = zeroconfDevice.IPAddress;
                if (!deviceByIp.TryGetValue(ip, out var discoveryDevice))
                {
                    discoveryDevice = new DiscoveryDevice
                    {
                        Address = System.Net.IPAddress.Parse(ip)
                    };
                    deviceByIp.TryAdd(ip, discoveryDevice);
                }
                
                BonjourKnownServices.PopulateMetadata(discoveryDevice, zeroconfDevice);
                // The first display name seen for an IP is kept, and later ones are ignored.
                discoveryDevice.Name ??= zeroconfDevice.DisplayName;
                // This is overwritten on every response, so the last response for an IP wins.
                discoveryDevice.XAddresses = zeroconfDevice.IPAddresses;
            }

            var discoveryDevices = deviceByIp.Values.ToList();
            if (Log.IsDebugEnabled)
            {
                foreach (var discoveryDevice in discoveryDevices)
                {
                    Log.Debug($"Discovered device: {discoveryDevice}");
                }
            }

            return discoveryDevices;
        }
        catch (OperationCanceledException)
        {
            Log.Debug("Cancelling Bonjour Discoverer");
            // On cancellation any partial results are discarded and an empty list is returned.
            return [];
        }
        finally
        {
            // This runs on every exit from the try, including the early empty returns, so the next
            // search can start.
            syncObj.Release();
        }
    }
}
