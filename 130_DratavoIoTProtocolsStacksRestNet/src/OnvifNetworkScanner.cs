/*
 * Implements INetworkScanner by running ONVIF WS-Discovery from each distinct IPv4 address on
 * Ethernet and Wi-Fi interfaces that are up. RunScanAsync hands these addresses to
 * RunInParallelAndCoalesceResultsAsync along with parallelScansCount. Each worker binds its own
 * UDP socket and calls OnvifDiscoveryProber with a one-second window, then every result is given
 * MAC, host name and vendor from the ARP helper. A flag guarded by a lock and a shared
 * CancellationTokenSource link RunScanAsync, CancelScan and IsScanningInProgress. Starting a scan
 * cancels a running one, and RunScanAsync reports errors or cancellation by returning an empty
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.IoT.NetStandardCommon.Concurrency;
using Dratavo.IoT.NetStandardCommon.Logging;
using Dratavo.IoT.NetStandardCommon.NetworkInventory;
using Dratavo.IoT.Protocols.Stacks.Rest.NetworkLocator.Onvif;
using Dratavo.IoT.Protocols.Stacks.Rest.NetworkLocator.Onvif.Models;


namespace Dratavo.IoT.Protocols.Stacks.Rest.NetworkLocator
{
    public class OnvifNetworkScanner : INetworkScanner
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly int parallelScansCount;
        private readonly object syncObj = new object();
        private bool isInProgress;
        /// <summary>
        /// isInProgress is read and written only under syncObj. A new source is created at the
        /// start of every scan, and the finally block compares tokens so that an older scan
        /// finishing late does not clear a newer scan's flag.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;


        public OnvifNetworkScanner(int parallelScansCount)
        {
            this.parallelScansCount = parallelScansCount;
        }


        public async Task<List<NetworkScanResult>> RunScanAsync()
        {
            lock (syncObj)
            {
                // A scan already running is cancelled before this one claims the flag; CancelScan
                // re-enters the same lock, which Monitor allows.
                if (isInProgress) CancelScan();
                isInProgress = true;
            }


            cancellationTokenSource = new CancellationTokenSource();

            // This token is what every worker observes and what the finally block later compares
            // against.
            CancellationToken cancellationToken = cancellationTokenSource.Token;

            try
            {

                // All addresses are scanned with the same token, so one CancelScan stops every
                // worker of this scan.
                List<NetworkScanResult> scanResults
                    = await GetAllUnicastIpAddresses()
                    .RunInParallelAndCoalesceResultsAsync(
                        async (unicastIpAddress) => await DiscoverForUnicastAddressAsync(unicastIpAddress, cancellationToken).ConfigureAwait(false),
                        parallelScansCount)
                    .ConfigureAwait(false);

                foreach (var networkScanResult in scanResults)
                {
                    // Runs one result at a time after all workers finish. A missing ARP entry
                    // leaves HostName, MacAddress and Manufacturer as they were.
                    AddArpInfoToScanResult(networkScanResult);
                    Log.Debug($"Network inventory search result for ONVIF: {networkScanResult}");
                }

                return scanResults;
            }
            catch (TaskCanceledException)
            {
                Log.Debug("ONVIF scan cancelled successfully");
            }
            catch (Exception ex)
            {
                Log.Warn("Error running ONVIF discovery", ex);
            }
            finally
            {
                lock (syncObj)
                {
                    // Clears the flag only if no newer scan has replaced the source. For example,
                    // when scan B cancels scan A, A sees B's token here and leaves B's flag set.
                    if (cancellationTokenSource?.Token == cancellationToken) isInProgress = false;
                }
            }


            return new List<NetworkScanResult>();

        }


        private static void AddArpInfoToScanResult(NetworkScanResult networkScanResult)
        {
            NetworkScanResult arpEntry = GetArpEntryFromIpAddress(networkScanResult.Ip);
            if (arpEntry != null)
            {
                networkScanResult.HostName = arpEntry.HostName;
                networkScanResult.MacAddress = arpEntry.MacAddress;
                networkScanResult.Manufacturer = arpEntry.Manufacturer;
            }
        }


        /// <summary>
        /// Returns distinct IPv4 addresses only; interfaces that are down or not Ethernet or Wi-Fi
        /// are skipped, and so are IPv6 addresses. An interface that throws is logged and skipped,
        /// so the rest are still listed.
        /// </summary>
        private static IEnumerable<string> GetAllUnicastIpAddresses()
        {
            var retVal = new List<string>();
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                try
                {
                    if (nic.OperationalStatus != OperationalStatus.Up)
                    {
                        continue;
                    }

                    if (nic.NetworkInterfaceType != NetworkInterfaceType.Wireless80211
                        && nic.NetworkInterfaceType != NetworkInterfaceType.Ethernet)
                    {
                        continue;
                    }

                    foreach (var addr in nic.GetIPProperties().UnicastAddresses)
                    {
                        if (addr?.Address == null) continue;
                        string address = addr.Address.ToString();
                        if (addr.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && !retVal.Contains(address))
                        {
                            retVal.Add(address);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Warn("Failed to retrieve unicast address for network interface " + nic.Name, ex);
                }
            }

            return retVal;
        }


        /// <summary>
        /// Maps each device to a result holding its IP, its model and the current UTC time.
        /// Cancellation and unexpected errors are rethrown so they reach RunScanAsync.
        /// ObjectDisposedException and SocketException, for example when the fixed port is already
        /// bound on that address, are logged and give an empty list for this address only.
        /// </summary>
        private static async Task<List<NetworkScanResult>> DiscoverForUnicastAddressAsync(string unicastAddress, CancellationToken cancellationToken)
        {
            try
            {
                Log.Debug("Starting ONVIF scan for " + unicastAddress);
                List<DiscoveryDevice> devices = await DiscoverOnvifDevicesAsync(unicastAddress, cancellationToken).ConfigureAwait(false);
                return devices.Select((discoveredDevice) => new NetworkScanResult
                {
                    Ip = discoveredDevice.Address.ToString(),
                    Model = discoveredDevice.Model,
                    Timestamp = DateTimeOffset.UtcNow
                }).ToList();
            }
            catch (TaskCanceledException)
            {
                Log.Debug("Cancelling scan on " + unicastAddress);
                throw;
            }
            catch (ObjectDisposedException ex)
            {
                Log.Debug("Error while cancelling scan", ex);
            }
            catch (System.Net.Sockets.SocketException e)
            {
                Log.Debug("Error while discovering on " + unicastAddress, e);
            }
            catch (Exception e)
            {
                Log.Warn("Error while discovering with address " + unicastAddress, e);
                throw;
            }


            return new List<NetworkScanResult>();

        }


        /// <summary>
        /// Takes the first ARP entry for the IP and fills Manufacturer from the vendor prefix of
        /// its MAC. Returns null when there is no entry, so the caller keeps its fields unchanged.
        /// </summary>
        private static NetworkScanResult GetArpEntryFromIpAddress(string ipAddress)
        {
            List<NetworkScanResult> arpEntries = NetworkScannerHelper.GetMacAddress(ipAddress);
            if (arpEntries == null || arpEntries.Count == 0)
            {
                Log.Debug("Couldn't get ARP info for " + ipAddress);
                return null;
            }

            NetworkScanResult networkScanResult = arpEntries.FirstOrDefault();

            if (networkScanResult == null)
            {
                Log.Debug("Couldn't get ARP info for " + ipAddress);
                return null;
            }

            networkScanResult.Manufacturer = NetworkScannerHelper.OrgUniqueIdentifierMap.GetVendor(networkScanResult.MacAddress);

            return networkScanResult;
        }


        private static async Task<List<DiscoveryDevice>> DiscoverOnvifDevicesAsync(string unicastAddress, CancellationToken cancellationToken)
        {

            // Binds to this interface's address on the fixed local port 3072; replies to the
            // probes arrive on this socket, which the using disposes after DiscoverAsync returns.
            var bindingAddress = new IPEndPoint(IPAddress.Parse(unicastAddress), 3072);
            using var client = new System.Net.Sockets.UdpClient(bindingAddress) { EnableBroadcast = true };
            // The 1 is in seconds, so each address listens for one second.
            var scanResults = await OnvifDiscoveryProber.DiscoverAsync(1, client, cancellationToken).ConfigureAwait(false);

            Log.Debug($"Found {scanResults.Count} ONVIF devices using unicast address {unicastAddress}");

            return scanResults;
        }


        /// <summary>
        /// Under the lock, marks the scan as stopped and cancels its token; does nothing when no
        /// scan is running. A second Cancel on the same source has no further effect.
        /// </summary>
        public void CancelScan()
        {
            Log.Debug("Cancelling ONVIF Scan");
            lock (syncObj)
            {
                if (!isInProgress)
                    return;

                isInProgress = false;

                cancellationTokenSource?.Cancel();

                Log.Debug("Cancelling ONVIF Scan");


                cancellationTokenSource?.Cancel();
            }
        }

        /// <summary>
        /// Reads the flag under the same lock that RunScanAsync and CancelScan use to write it.
        /// </summary>
        public bool IsScanningInProgress()
        {
            lock (this.syncObj)
            {
                return this.isInProgress;
            }
        }
    }
}
