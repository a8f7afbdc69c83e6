/*
 * Runs one network search at a time across a ping scanner and OnvifNetworkScanner, merges their
 * results by IP address and hands the merged set once to a completion callback. StartScanning
 * stops any earlier search, builds the host list, starts a one-shot timeout timer and runs both
 * scanners on the thread pool. Results are stored only while the scanners list still belongs to
 * this search. FinalizationAsync is reached either when both scanners finish or when the timer
 * fires. The first of these stops the scanners, takes the collected dictionary and invokes the
 * callback; the later call does not invoke it again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Dratavo.IoT.NetStandardCommon.Logging;
using Dratavo.IoT.NetStandardCommon.NetworkInventory;
using Dratavo.IoT.NGCommon;
using System.Threading;

namespace Dratavo.IoT.Protocols.Stacks.Rest.NetworkLocator
{
    public class NetworkScannerProcessor
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Guards scanners, scanTimeoutTimer, isFinalized, onFinished and the swap of networkInfo;
        /// the methods lock it again while already holding it, which Monitor allows.
        /// </summary>
        private readonly object scannerLocker = new object();
        private Timer scanTimeoutTimer;
        private Func<ConcurrentDictionary<string, NetworkScanResult>, Task> onFinished;
        /// <summary>
        /// Reset by StartScanning and set by the first FinalizationAsync, so onFinished runs once
        /// per search.
        /// </summary>
        private bool isFinalized;
        /// <summary>
        /// The list identity marks the current search. StopScanning only nulls its entries, while a
        /// new StartScanning replaces the list, which makes the tasks of older searches drop their
        /// results.
        /// </summary>
        private List<INetworkScanner> scanners;
        public string SearchId { get; }
        private ConcurrentDictionary<string, NetworkScanResult> networkInfo = new ConcurrentDictionary<string, NetworkScanResult>();

        public NetworkScannerProcessor(string searchId)
        {
            this.SearchId = searchId;
        }

        public void StartScanning(string inputRange, int timeoutMSec, int pingTimeoutMSec, int parallelScansCount, string gatewayIp, Func<ConcurrentDictionary<string, NetworkScanResult>, Task> onFinished)
        {
            Log.Debug($"{nameof(StartScanning)} with params: {nameof(inputRange)} = {inputRange}, {nameof(timeoutMSec)} = {timeoutMSec}, {nameof(pingTimeoutMSec)} = {pingTimeoutMSec}, {nameof(parallelScansCount)} = {parallelScansCount}, {nameof(gatewayIp)} = {gatewayIp}");
            this.StopScanning();

            var hosts = new List<string>();
            // A range string that yields no blocks, such as an empty one, falls back to scanning
            // the gateway's subnet.
            var ipRanges = inputRange.Split(NetworkInventoryConstants.RangeDelimiters, StringSplitOptions.RemoveEmptyEntries);
            if (ipRanges.Any())
            {
                foreach (var block in ipRanges)
                {
                    var ipAddresses = IpAddressUtilities.GetIpAddresses(block);
                    foreach (var ipAddress in ipAddresses)
                    {
                        hosts.Add(ipAddress.ToString());
                    }
                }
            }
            else
            {
                var ipElements = gatewayIp.Split('.');
                for (var i = 0; i < 256; ++i)
                {
                    hosts.Add(($"{ipElements[0]}.{ipElements[1]}.{ipElements[2]}.{i}"));
                }
            }

            // Drops whatever an earlier search left behind before the new one starts collecting.
            this.networkInfo.Clear();

            this.onFinished = onFinished;
            this.isFinalized = false;

            // Fires once after timeoutMSec, since the period is Timeout.Infinite, and finalizes
            // the search even if a scanner is still running.
            this.scanTimeoutTimer = new Timer(this.TimeoutTimerHandlerAsync, null,
               timeoutMSec, Timeout.Infinite);

            var scanners = new List<INetworkScanner>
            {
                new ConcurrentPingNetworkScanner(hosts, pingTimeoutMSec, parallelScansCount),
                new OnvifNetworkScanner(parallelScansCount)
            };
            this.scanners = scanners;

            // Not awaited: StartScanning returns at once and the outcome reaches the caller only
            // through onFinished.
            Task.Run(async () =>
            {
                await Task.WhenAll(scanners.Select(async (scanner) =>
                {
                    var scanResults = await scanner.RunScanAsync().ConfigureAwait(false);
                    lock (this.scannerLocker)
                    {
                        // The captured list is compared with the field so a scanner of a
                        // superseded search cannot add to the new search's results.
                        if (scanResults.Any() && ReferenceEquals(this.scanners, scanners))
                        {
                            this.StoreResultHandler(scanResults);
                        }
                    }
                })).ConfigureAwait(false);

                // Only the search that is still current finalizes; a replaced one just ends.
                if (ReferenceEquals(this.scanners, scanners))
                {
                    await this.FinalizationAsync().ConfigureAwait(false);
                }
            });
        }

        public void StopScanning()
        {
            Log.Debug($"{nameof(StopScanning)}");
            lock (this.scannerLocker)
            {
                // Disposing the timer here means the timeout of a stopped search is not left
                // pending.
                if (this.scanTimeoutTimer != null)
                {
                    this.scanTimeoutTimer.Dispose();
                    this.scanTimeoutTimer = null;
                }

                if (this.scanners != null)
                {
                    // Each scanner is cancelled and its slot nulled, which makes
                    // IsScanningInProgress report false while the list itself stays in place.
                    for (int i = 0; i < this.scanners.Count; ++i)
                    {
                        var scanner = this.scanners[i];
                        if (scanner != null)
                        {
                            scanner.CancelScan();
                            this.scanners[i] = null;
                        }
                    }
                }
            }
        }

        public bool IsScanningInProgress()
        {
            lock(scannerLocker)
            {
                return this.scanners != null && this.scanners.Any(s => s != null && s.IsScanningInProgress());
            }
        }

        /// <summary>
        /// Declared async void because a timer callback must return void; the catch keeps an
        /// exception from escaping onto the thread pool.
        /// </summary>
        private async void TimeoutTimerHandlerAsync(object state)
        {
            Log.Debug($"{nameof(this.TimeoutTimerHandlerAsync)}");

            try
            {
                await this.FinalizationAsync().ConfigureAwait(false);
            }    
            catch (Exception e)
            {
                Log.Error(nameof(this.TimeoutTimerHandlerAsync), e);
                this.StopScanning();
            }
        }

        private void StoreResultHandler(IEnumerable<NetworkScanResult> networkScanResults)
        {
            try
            {
                lock (this.scannerLocker)
                {
                    foreach (var result in networkScanResults)
                    {
                        if (result is null)
                        {
                            continue;
                        }

                        // Merges with the entry for the same IP: non-empty existing fields win,
                        // empty ones are filled from the new result, and Timestamp always takes
                        // the new value. For example, a stored entry with a MacAddress but no
                        // Model, plus a new result with a Model for the same IP, end as one entry
                        // with both.
                        if (this.networkInfo.ContainsKey(result.Ip))
                        {
                            // update value
                            var item = new NetworkScanResult();
                            // The key can be present but hold a null value, in which case the new
                            // result replaces it.
                            networkInfo.TryGetValue(result.Ip, out var existingItem);
                            if (existingItem != null)
                            {
                                item.HostName = string.IsNullOrEmpty(existingItem.HostName) ? result.HostName : existingItem.HostName;
                                item.Ip = string.IsNullOrEmpty(existingItem.Ip) ? result.Ip : existingItem.Ip;
                                item.MacAddress = string.IsNullOrEmpty(existingItem.MacAddress) ? result.MacAddress : existingItem.MacAddress;
                                item.Manufacturer = string.IsNullOrEmpty(existingItem.Manufacturer) ? result.Manufacturer : existingItem.Manufacturer;
                                item.Model = string.IsNullOrEmpty(existingItem.Model) ? result.Model : existingItem.Model;
                                item.ProtocolAdapter = string.IsNullOrEmpty(existingItem.ProtocolAdapter) ? result.ProtocolAdapter : existingItem.ProtocolAdapter;
                                item.Timestamp = result.Timestamp;
                            }
                            else
                            {
                                item = result;
                            }

                            Log.Debug($"Storing result: {item}");
                            networkInfo[result.Ip] = item;
                        }
                        else
                        {
                            // add new
                            this.networkInfo.TryAdd(result.Ip, result);
                        }
                    }
                }   
            }
            catch (Exception e)
            {
                Log.Error(nameof(this.StoreResultHandler), e);
                this.StopScanning();
            }
        }

        private async Task FinalizationAsync()
        {
            Log.Debug("Finalizing network searches");
            bool firstFinish;
            ConcurrentDictionary<string, NetworkScanResult> networkInfo;
            Func<ConcurrentDictionary<string, NetworkScanResult>, Task> onFinished;
            lock (this.scannerLocker)
            {
                // When reached from the timer while scans still run, this cancels them; on normal
                // completion nothing is left running.
                if (this.IsScanningInProgress())
                {
                    this.StopScanning();
                }

                firstFinish = !this.isFinalized;
                this.isFinalized = true;

                onFinished = this.onFinished;

                networkInfo = this.networkInfo;
                Log.Debug($"Finalizing network search: found {networkInfo.Count} results");

                foreach (var result in networkInfo)
                {
                    Log.Debug($"Final results: {result}");
                }

                // The old dictionary goes to the callback and is no longer written to here; later
                // stores go into the fresh one.
                this.networkInfo = new ConcurrentDictionary<string, NetworkScanResult>();
            }

            // The callback runs outside the lock, so a slow callback does not hold scannerLocker.
            if (firstFinish && onFinished != null)
            {
                await onFinished(networkInfo).ConfigureAwait(false);
            }
        }
    }
}
