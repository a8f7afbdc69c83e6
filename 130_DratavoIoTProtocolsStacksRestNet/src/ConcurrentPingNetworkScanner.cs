/*
 * Pings a fixed list of hosts with a bounded number of concurrent pings. Each host that answers
 * becomes network scan results, built by reading the local ARP table for its MAC address and
 * looking up the vendor of that MAC. RunScanAsync marks the scanner busy and creates a
 * cancellation token source under syncObj, then hands every host to ExecutePingForSingleHostAsync
 * through ConcurrencyHelper. Afterwards it tears the state down with FinishScan, but only if no
 * newer run has replaced its token source. CancelScan, which a newer RunScanAsync also calls,
 * clears the busy flag and cancels the current token; the per-host method reads that token when it
 * starts.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.IoT.NetStandardCommon.Concurrency;
using Dratavo.IoT.NetStandardCommon.Logging;
using Dratavo.IoT.NetStandardCommon.NetworkInventory;
using Dratavo.IoT.Protocols.Stacks.Rest.NetworkLocator;

namespace Dratavo.IoT.Protocols.Stacks.Rest.NetworkLocator
{
    /// <summary>
    /// ICMP protocol network device scanner.
    /// </summary>
    public class ConcurrentPingNetworkScanner : INetworkScanner
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly List<string> hosts;
        private readonly int timeoutPerHost;
        private readonly int maxParallelScans;
        /// <summary>
        /// True from the start of RunScanAsync until CancelScan or FinishScan clears it; written
        /// under syncObj but read without it by IsScanningInProgress.
        /// </summary>
        private bool isInProgress;
        /// <summary>
        /// Guards isInProgress and cancellationTokenSource; Monitor locks are reentrant, so
        /// FinishScan can call CancelScan while already holding it.
        /// </summary>
        private object syncObj = new object();
        private readonly byte[] pingBodyBuffer;
        private readonly PingOptions pingOptions;
        /// <summary>
        /// Belongs to the newest run only: each RunScanAsync replaces it and FinishScan sets it to
        /// null, so a run compares it with its own copy before tearing down.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Create new instance of <see cref="ConcurrentPingNetworkScanner"/>
        /// </summary>
        /// <param name="hosts">The list of hosts to ping</param>
        /// <param name="timeoutPerHost">Host reply timeout</param>
        /// <param name="maxParallelScans">Amount of parallel pings at max</param>
        public ConcurrentPingNetworkScanner(List<string> hosts, int timeoutPerHost, int maxParallelScans)
        {
            this.hosts = hosts;
            this.timeoutPerHost = timeoutPerHost;
            this.maxParallelScans = maxParallelScans;
            pingBodyBuffer = Encoding.ASCII.GetBytes("hi all");
            // A TTL of 32 hops and the don't-fragment flag, shared by every ping of this scanner.
            pingOptions = new PingOptions(32, true);
        }

        /// <inheritdoc/>
        public bool IsScanningInProgress()
        {
            return isInProgress;
        }

        private async Task<List<NetworkScanResult>> ExecutePingForSingleHostAsync(string host, int timeout)
        {
            Log.Debug($"ExecutePingForSingleHostAsync: Start pinging {host}...");

            using (var ping = new Ping())
            {
                try
                {
                    // The token only stops the Task.Run from starting if the scan was already
                    // cancelled; once SendPingAsync is running it completes or times out after
                    // timeout milliseconds on its own. A cancelled start surfaces as the
                    // TaskCanceledException caught below.
                    var reply = await Task.Run(async () => await ping.SendPingAsync(host, timeout, pingBodyBuffer, pingOptions).ConfigureAwait(false), cancellationTokenSource.Token).ConfigureAwait(false);
                    if (reply?.Status == IPStatus.Success)
                    {
                        var ip = reply.Address.ToString();

                        // Only the ARP entry for this address is asked for, but every matching
                        // line of the output becomes a result.
                        var results = NetworkScannerHelper.GetMacAddress(ip);
                        if (results is null)
                        {
                            // no data found in ARP table
                            Log.Debug($"Got ping reply for {ip} but couldn't get ARP info");
                            return new List<NetworkScanResult>();
                        }

                        var items = new List<NetworkScanResult>();
                        foreach (var result in results)
                        {
                            var vendorName = NetworkScannerHelper.OrgUniqueIdentifierMap.GetVendor(result.MacAddress);
                            result.Manufacturer = vendorName;
                            Log.Debug($"Got ping reply for {ip}, device {result.Manufacturer}");
                            items.Add(result);
                        }

                        return items;
                    }
                }
                catch (TaskCanceledException)
                {
                    Log.Info($"Ping scan cancelled for {host}");
                }
                catch (Exception ex)
                {
                    Log.Error($"Error occurred while pinging {host}", ex);
                }
            }

            // Timeouts, unreachable hosts, cancellation and errors all end here with an empty
            // list, so one failing host does not fail the whole scan.
            return new List<NetworkScanResult>();
        }

        /// <summary>
        /// Runs under syncObj. It cancels the token if the scan is still marked busy, then disposes
        /// and drops the token source so the next run starts without it.
        /// </summary>
        private void FinishScan()
        {
            lock(syncObj)
            {
                CancelScan();

                if (cancellationTokenSource != null)
                {
                    cancellationTokenSource.Dispose();
                    cancellationTokenSource = null;
                }

                Log.Debug($"{nameof(ConcurrentPingNetworkScanner)}.{nameof(ExecutePingForSingleHostAsync)} finished");
            }
        }

        /// <summary>
        /// Run ICMP protocol discovery scan
        /// </summary>
        public async Task<List<NetworkScanResult>> RunScanAsync()
        {
            Log.Debug($"{nameof(RunScanAsync)} with params: {nameof(maxParallelScans)} = {maxParallelScans}, {nameof(timeoutPerHost) } = {timeoutPerHost}");

            CancellationTokenSource scanTokenSource;
            lock (syncObj)
            {
                // A scan already running is cancelled rather than awaited; its own RunScanAsync
                // later finds the field replaced and only disposes its own token source.
                if (isInProgress)
                {
                    CancelScan();
                }

                // These are set under the lock, and this run keeps its own token source so it only
                // finishes the scan state that it started.
                isInProgress = true;
                cancellationTokenSource = new CancellationTokenSource();
                scanTokenSource = cancellationTokenSource;
            }

            // Each host goes through ExecutePingForSingleHostAsync with its own Ping, and
            // maxParallelScans is passed as the parallel limit.
            var results = await ConcurrencyHelper.RunInParallelAndCoalesceResultsAsync(
                hosts,
                async (host) => await ExecutePingForSingleHostAsync(host, this.timeoutPerHost).ConfigureAwait(false),
                maxParallelScans
            ).ConfigureAwait(false);

            Log.Info($"Found {results.Count} devices with ping scan");

            lock (syncObj)
            {
                // Only the run that still owns the field may finish the scan; otherwise it would
                // cancel and dispose a newer run's token and clear that run's busy flag.
                if (ReferenceEquals(cancellationTokenSource, scanTokenSource))
                {
                    this.FinishScan();
                }
                else
                {
                    scanTokenSource.Dispose();
                }
            }

            return results;
        }

        /// <inheritdoc/>
        public void CancelScan()
        {
            Log.Debug($"{nameof(ConcurrentPingNetworkScanner)}.{nameof(CancelScan)}");
            lock (syncObj)
            {
                if (!isInProgress)
                {
                    return;
                }

                isInProgress = false;
                if (cancellationTokenSource != null)
                {
                    cancellationTokenSource.Cancel();
                }
            }
        }
    }
}
