/*
 * Runs one Bonjour/mDNS discovery at a time and turns the resolved hosts into DiscoveryDevice
 * entries, one per IP address. If the caller gives no service types, it first browses the network
 * for five seconds and uses every service type it finds. It then resolves hosts for those types
 * within the caller's timeout. BonjourKnownServices.PopulateMetadata fills in each device's
 * details, and hosts that share an IP merge into one entry. A call that overlaps another, finds no
 * services or is cancelled returns an empty list.
 */
using System.Net;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Protocols.Utilities.NetworkLocator.Onvif.Models;
using Zeroconf;

namespace Dratavo.IoT.Protocols.Utilities.NetworkLocator.Bonjour;

public static class BonjourDiscoverer
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    private static readonly TimeSpan BrowseDomainTime = TimeSpan.FromSeconds(5);
    /// <summary>
    /// This semaphore is static, so it is shared by every caller in the process. A count of 1 lets
    /// only one discovery run at a time.
    /// </summary>
    private static readonly SemaphoreSlim syncObj = new(1, 1);

    public static async Task<List<DiscoveryDevice>> DiscoverServicesAsync(
        int timeoutSeconds,
        IList<string>? serviceTypes = default,
        CancellationToken cancellationToken = default)
    {
        // A zero wait tries the lock without queueing, so a concurrent call returns at once with
        // an empty list. This return sits before the try, so the finally only releases a lock that
        // was actually taken.
        if (!await syncObj.WaitAsync(0, cancellationToken))
        {
            Log.Info("Another Bonjour search is already in progress");
            return [];
        }

        try
        {
            if (serviceTypes is null || serviceTypes.Count == 0)
            {
                var browseOptions = new BrowseDomainsOptions { ScanTime = BrowseDomainTime };
                Log.Debug($"Scanning {BrowseDomainTime.Seconds} seconds for all services on network");
                var domains = await ZeroconfResolver.BrowseDomainsAsync(browseOptions, null, cancellationToken);
                // The keys of the browse result are the service types resolved in the next step.
                serviceTypes = domains.Select(x => x.Key).ToList();
            }

            // Only the browse path can reach here with an empty list, because a caller's non-empty
            // list skips the block above.
            if (serviceTypes.Count == 0)
            {
                Log.Info("No services available on the network. Nothing to scan.");
                return [];
            }

            Log.Debug($"Scanning {timeoutSeconds} seconds for the following services: {string.Join(',', serviceTypes)}");
            var zeroconfHosts = await ZeroconfResolver.ResolveAsync(
                serviceTypes, TimeSpan.FromSeconds(timeoutSeconds), cancellationToken: cancellationToken);

            var idToDiscoveryDeviceLookup = new Dictionary<string, DiscoveryDevice>();

            foreach (var zeroconfHost in zeroconfHosts)
            {
                var ip = zeroconfHost.IPAddress;
                if (!idToDiscoveryDeviceLookup.TryGetValue(ip, out var discoveryDevice))
                {
                    discoveryDevice = new DiscoveryDevice { Address = IPAddress.Parse(ip) };
                    idToDiscoveryDeviceLookup.TryAdd(ip, discoveryDevice);
                }

                // Metadata runs once per host record, and its ??= assignments keep values found
                // earlier for the same IP.
                BonjourKnownServices.PopulateMetadata(discoveryDevice, zeroconfHost);

                // The first display name seen for an IP is kept, unless metadata already set a
                // name.
                discoveryDevice.Name ??= zeroconfHost.DisplayName;
                // This is overwritten on every record, so the last host seen for the IP decides
                // the address list.
                discoveryDevice.XAddresses = zeroconfHost.IPAddresses;
            }

            var results = idToDiscoveryDeviceLookup.Values.ToList();
            // The check skips formatting every device when debug logging is off.
            if (Log.IsDebugEnabled)
            {
                foreach (var discoveryDevice in results)
                {
                    Log.Debug($"Discovered device: {discoveryDevice}");
                }
            }

            return results;
        }
        catch (OperationCanceledException)
        {
            // Cancellation during the browse or the resolve gives an empty list, not partial
            // results. Other exceptions propagate after the finally runs.
            Log.Debug("Cancelling Bonjour Discoverer");
            return [];
        }
        finally
        {
            syncObj.Release();
        }
    }
}
