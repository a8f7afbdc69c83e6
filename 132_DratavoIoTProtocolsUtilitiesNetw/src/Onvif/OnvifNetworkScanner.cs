/*
 * Runs an ONVIF device scan and returns the devices found, each filled in with host name, MAC
 * address and manufacturer from ARP data. RunScanAsync takes every unicast IP address from
 * NetworkScannerHelper and runs a discovery task per address through ConcurrencyHelper, passing
 * parallelScansCount along. It then looks up ARP information for each result, one at a time. A
 * lock on syncObj guards the in-progress flag that CancelScan and IsScanningInProgress read, and
 * starting a scan while one runs cancels the earlier one first. Cancellation and failures end in
 * an empty list rather than an exception.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

using Dratavo.IoT.Common.Concurrency;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Common.NetworkInventory;
using Dratavo.IoT.Protocols.Utilities.NetworkLocator.Onvif.Models;

namespace Dratavo.IoT.Protocols.Utilities.NetworkLocator.Onvif
{
    public class OnvifNetworkScanner : INetworkScanner
    {
        private static readonly ILogWrapper Log =
            GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly int parallelScansCount;
        private readonly bool usePInvokeForArp;
        /// <summary>
        /// Guards isInProgress; RunScanAsync, CancelScan and IsScanningInProgress all take it
        /// before touching the flag.
        /// </summary>
        private readonly object syncObj = new object();
        private bool isInProgress;
        /// <summary>
        /// Holds the source of the most recent scan, so an older scan's finally block can compare
        /// against it to tell whether it is still the current one.
        /// </summary>
        private CancellationTokenSource? cancellationTokenSource;

        public OnvifNetworkScanner(int parallelScansCount, bool usePInvokeForArp)
        {
            this.parallelScansCount = parallelScansCount;
            this.usePInvokeForArp = usePInvokeForArp;
        }

        public async Task<List<NetworkScanResult>> RunScanAsync()
        {
            lock (syncObj)
            {
                // Cancelling here trips the earlier scan's token so it stops; CancelScan clears
                // the flag and the next line sets it again for the new scan. Entering the lock
                // again inside CancelScan works because Monitor locks are re-entrant.
                if (isInProgress)
                {
                    CancelScan();
                }

                isInProgress = true;
            }

            // Each scan gets its own source, kept in a local so the finally block can later
            // compare it with the field.
            var scanTokenSource = new CancellationTokenSource();
            cancellationTokenSource = scanTokenSource;
            var cancellationToken = scanTokenSource.Token;
            try
            {
                var discoveredDevices = await ConcurrencyHelper.RunInParallelAndCoalesceResultsAsync(
                        NetworkScannerHelper.GetAllUnicastIpAddresses(),
                        async unicastIpAddress => await DiscoverForUnicastAddressAsync(unicastIpAddress, cancellationToken)
                            .ConfigureAwait(false),
                        parallelScansCount)
                    .ConfigureAwait(false);

                // ARP lookups start only after all discovery tasks finish, run one after another,
                // and write into the same result objects that are returned.
                foreach (var result in discoveredDevices)
                {
                    var arpInfo = await NetworkScannerHelper.GetArpInfoAsync(result.Ip, usePInvokeForArp)
                        .ConfigureAwait(false);
                    result.HostName = arpInfo.HostName;
                    result.MacAddress = arpInfo.MacAddress;
                    result.Manufacturer = arpInfo.Manufacturer;
                    Log.Debug($"Network inventory search result for ONVIF: {result}");
                }

                return discoveredDevices;
            }
            catch (TaskCanceledException)
            {
                // Task cancellation is an expected behavior
                Log.Debug("ONVIF scan cancelled successfully");
            }
            catch (Exception e)
            {
                Log.Warn("Error running ONVIF discovery", e);
            }
            finally
            {
                lock (syncObj)
                {
                    // Only the scan that still owns the field clears the flag; if a newer scan has
                    // replaced the source, its state is left alone. For example, scan A cancelled
                    // by scan B arrives here with the field pointing at B's source and leaves
                    // isInProgress true.
                    if (cancellationTokenSource == scanTokenSource)
                    {
                        isInProgress = false;
                    }
                }
            }

            // Reached after either catch, so cancellation or any error yields an empty list and no
            // partial results.
            return new List<NetworkScanResult>();
        }

        /// <summary>
        /// Runs one probe with a one-second timeout and maps each discovered device to a scan
        /// result stamped with the current UTC time; unicastAddress appears only in log messages.
        /// TaskCanceledException and unexpected exceptions are rethrown, which ends the whole scan
        /// in RunScanAsync. ObjectDisposedException and SocketException are logged and give an
        /// empty list for this address. An OperationCanceledException that is not a
        /// TaskCanceledException falls to the general handler.
        /// </summary>
        private static async Task<List<NetworkScanResult>> DiscoverForUnicastAddressAsync(
            string unicastAddress,
            CancellationToken cancellationToken)
        {
            try
            {
                Log.Debug($"Starting ONVIF scan for {unicastAddress}");
                var discoveryDeviceInfoList =
                    await OnvifSearchProber.SearchWithProbeAsync(timeoutSeconds: 1, cancellationToken).ConfigureAwait(false);
                Log.Debug($"Found {discoveryDeviceInfoList.Count} ONVIF devices using unicast address {unicastAddress}");
                
                return discoveryDeviceInfoList.Select(discoveredDevice => new NetworkScanResult
                {
                    Ip = discoveredDevice.Address.ToString(),
                    Model = discoveredDevice.Model, Timestamp = DateTimeOffset.UtcNow
                }).ToList();
            }
            catch (TaskCanceledException)
            {
                Log.Debug($"Cancelling scan on {unicastAddress}");
                throw;
            }
            catch (ObjectDisposedException ode)
            {
                // Task cancellation is an expected behavior
                Log.Debug("Error while cancelling scan", ode);
            }
            catch (SocketException se)
            {
                // Any issue connecting with network should not throw exception
                Log.Debug($"Error while discovering on {unicastAddress}", se);
            }
            catch (Exception e)
            {
                Log.Warn($"Error while discovering with address {unicastAddress}", e);
                throw;
            }

            return new List<NetworkScanResult>();
        }

        /// <summary>
        /// Does nothing when no scan is running; otherwise clears the flag and cancels the current
        /// source under the lock, so a concurrent RunScanAsync sees a consistent state.
        /// </summary>
        public void CancelScan()
        {
            Log.Debug("Cancelling ONVIF Scan");
            lock (syncObj)
            {
                if (!isInProgress)
                {
                    return;
                }

                isInProgress = false;
                cancellationTokenSource?.Cancel();

                Log.Debug("Cancelling ONVIF Scan");

                if (cancellationTokenSource != null)
                {
                    cancellationTokenSource.Cancel();
                }
            }
        }

        public bool IsScanningInProgress()
        {
            lock (syncObj)
            {
                return isInProgress;
            }
        }
    }
}
