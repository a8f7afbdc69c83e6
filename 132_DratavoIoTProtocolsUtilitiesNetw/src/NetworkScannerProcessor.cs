using System.Collections.Concurrent;
using System.Reflection;

using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Common.NetworkInventory;
using Dratavo.IoT.Protocols.Utilities.NetworkLocator.Bonjour;
using Dratavo.IoT.Protocols.Utilities.NetworkLocator.Onvif;
using Dratavo.IoT.Protocols.Utilities.NetworkLocator.Ping;

namespace Dratavo.IoT.Protocols.Utilities.NetworkLocator;

/// <summary>
/// Runs ping, ONVIF and Bonjour scanners together for one search, merges their partial results per
/// IP address, and hands the merged set to the caller exactly once, either when every scanner has
/// returned or when the global timeout fires, whichever comes first.
/// </summary>
public class NetworkScannerProcessor
{
    /// <summary>
    /// Timer for scan completion
    /// </summary>
    private Timer? scanTimeoutTimer;

    /// <summary>
    /// Callback receiving the inventory IP addresses and protocols when the search is concluded
    /// </summary>
    private Func<ConcurrentDictionary<string, NetworkScanResult>, Task>? onFinished;

    /// <summary>
    /// A flag to ensure that onFinished is raised only once, and not if stopped
    /// </summary>
    private bool isFinalized;

    /// <summary>
    /// Collection of network scanners in progress
    /// </summary>
    private List<INetworkScanner>? scanners;

    /// <summary>
    /// Search ID
    /// </summary>
    public string SearchId { get; }

    /// <summary>
    /// Cross-thread synchronization
    /// </summary>
    private readonly object scannerLocker = new();

    /// <summary>
    /// Inventory items as they are reported by individual scanners
    /// </summary>
    private ConcurrentDictionary<string, NetworkScanResult> networkInfo = new();

    public NetworkScannerProcessor(string searchId) => SearchId = searchId;

    /// <summary>
    /// Run discovery using multiple protocols and call-out when done
    /// </summary>
    /// <param name="inputRange">IP Range in CIDR/Range/Mask form, empty means use the same range as the Gateway</param>
    /// <param name="timeoutMSec">Scan Timeout</param>
    /// <param name="pingTimeoutMSec">Ping Scan Timeout</param>
    /// <param name="parallelScansCount">How many scans to run in parallel</param>
    /// <param name="gatewayIp">Gateway IP Address</param>
    /// <param name="onFinished">Function to call when done</param>
    /// <param name="usePInvokeForArp">Forces PInvoke call for querying the yet unknown ARP cache instead of reading /proc/net/arp</param>
    public void StartScanning(string inputRange, int timeoutMSec, int pingTimeoutMSec, int parallelScansCount, string gatewayIp, Func<ConcurrentDictionary<string, NetworkScanResult>, Task> onFinished, bool usePInvokeForArp)
    {
        Log.Debug($"{nameof(StartScanning)} with params: {nameof(inputRange)} = {inputRange}, {nameof(timeoutMSec)} = {timeoutMSec}, {nameof(pingTimeoutMSec)} = {pingTimeoutMSec}, {nameof(parallelScansCount)} = {parallelScansCount}, {nameof(gatewayIp)} = {gatewayIp}");

        // Cancels any earlier scan first so its timer and scanners cannot report into the state
        // that is reset below.
        StopScanning();

        var ips = new List<string>();
        var ranges = inputRange.Split(NetworkInventoryConstants.RangeDelimiters, StringSplitOptions.RemoveEmptyEntries);
        if (ranges.Any())
        {
            foreach (var addr in ranges)
            {
                var addresses = IpAddressUtilities.GetIpAddresses(addr);
                ips.AddRange(addresses.Select(ip => ip.ToString()));
            }
        }
        else
        {
            var baseIp = gatewayIp.Split('.');
            for (var lastOctet = 0; lastOctet < 256; ++lastOctet)
            {
                ips.Add($"{baseIp[0]}.{baseIp[1]}.{baseIp[2]}.{lastOctet}");
            }
        }

        // Reset before the timer and the scanners start, so a finalization from this run never
        // sees results or the finished flag left over from the previous run.
        List<INetworkScanner> runScanners;
        lock (scannerLocker)
        {
            networkInfo.Clear();
            this.onFinished = onFinished;
            isFinalized = false;

            //defining global scan period for all selected protocols
            scanTimeoutTimer = new Timer(TimeoutTimerHandlerAsync, null, timeoutMSec, Timeout.Infinite);

            scanners = runScanners =
            [
                new ConcurrentPingNetworkScanner(ips, pingTimeoutMSec, parallelScansCount, usePInvokeForArp),
                new OnvifNetworkScanner(parallelScansCount, usePInvokeForArp),
                new BonjourNetworkScanner(usePInvokeForArp)
            ];
        }

        // Fire-and-forget so the caller returns at once; completion is reported through onFinished
        // rather than by awaiting this method.
        _ = Task.Run(async () =>
        {
            await Task
                .WhenAll(runScanners.Select(async scanner =>
                {
                    var scannerResults = await scanner
                        .RunScanAsync()
                        .ConfigureAwait(false);

                    // An empty result from one scanner is skipped so it does not take the lock for
                    // nothing.
                    if (scannerResults.Any())
                    {
                        lock (scannerLocker)
                        {
                            if (ReferenceEquals(scanners, runScanners))
                            {
                                StoreResultHandler(scannerResults);
                            }
                        }
                    }
                }))
                .ConfigureAwait(false);

            // This path and the timeout handler can both reach finalization; the isFinalized flag
            // decides which of them actually reports.
            await FinalizationAsync(runScanners).ConfigureAwait(false);
        });
    }

    /// <summary>
    /// Stop scanning
    /// </summary>
    public void StopScanning()
    {
        Log.Debug(nameof(StopScanning));

        lock (scannerLocker)
        {
            if (scanTimeoutTimer != null)
            {
                scanTimeoutTimer.Dispose();
                scanTimeoutTimer = null;
            }

            if (scanners != null)
            {
                for (var i = 0; i < scanners.Count; i++)
                {
                    var scanner = scanners[i];
                    if (scanner != null)
                    {
                        scanner.CancelScan();
                        // Slots are nulled rather than the list cleared, so the progress check
                        // must tolerate null entries.
                        scanners[i] = null!;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Check if the scanning is in progress
    /// </summary>
    /// <returns>true if scanning is in progress</returns>
    public bool IsScanningInProgress()
    {
        lock (scannerLocker)
        {
            // Requires StartScanning to have run first, because scanners is null until then.
            return scanners!.Any(s => s != null && s.IsScanningInProgress());
        }
    }

    /// <summary>
    /// Timeout timer handler
    /// </summary>
    /// <param name="state">Not used</param>
    private async void TimeoutTimerHandlerAsync(object? state)
    {
        Log.Debug(nameof(TimeoutTimerHandlerAsync));

        try
        {
            await FinalizationAsync().ConfigureAwait(false);
        }
        catch (Exception e)
        {
            Log.Error(nameof(TimeoutTimerHandlerAsync), e);
            StopScanning();
        }
    }

    /// <summary>
    /// Store the inventory item into the internal structure
    /// </summary>
    /// <param name="networkScanResults">Partial inventory item to store</param>
    private void StoreResultHandler(IEnumerable<NetworkScanResult> networkScanResults)
    {
        try
        {
            lock (scannerLocker)
            {
                foreach (var r in networkScanResults)
                {
                    if (r == null)
                    {
                        continue;
                    }

                    // Merge rule: a field already stored wins, and the new result fills only empty
                    // fields. The timestamp, however, always takes the newest report.
                    if (networkInfo.ContainsKey(r.Ip))
                    {
                        var tempResult = new NetworkScanResult();

                        networkInfo.TryGetValue(r.Ip, out var r1);
                        if (r1 != null)
                        {
                            tempResult.HostName = string.IsNullOrEmpty(r1.HostName) ? r.HostName : r1.HostName;
                            tempResult.Ip = string.IsNullOrEmpty(r1.Ip) ? r.Ip : r1.Ip;
                            tempResult.MacAddress = string.IsNullOrEmpty(r1.MacAddress) ? r.MacAddress : r1.MacAddress;
                            tempResult.Manufacturer = string.IsNullOrEmpty(r1.Manufacturer) ? r.Manufacturer : r1.Manufacturer;
                            tempResult.Model = string.IsNullOrEmpty(r1.Model) ? r.Model : r1.Model;
                            tempResult.ProtocolAdapter = string.IsNullOrEmpty(r1.ProtocolAdapter) ? r.ProtocolAdapter : r1.ProtocolAdapter;
                            tempResult.Timestamp = r.Timestamp;
                        }
                        else
                        {
                            tempResult = r;
                        }

                        Log.Debug($"Storing result: {tempResult}");

                        networkInfo[r.Ip] = tempResult;
                    }
                    else
                    {
                        networkInfo.TryAdd(r.Ip, r);
                    }
                }
            }
        }
        catch (Exception e)
        {
            Log.Error(nameof(StoreResultHandler), e);
            StopScanning();
        }
    }

    /// <summary>
    /// Conclude the search
    /// </summary>
    private Task FinalizationAsync() => FinalizationAsync(null);

    /// <summary>
    /// Conclude the search, unless it belongs to a run that has since been replaced
    /// </summary>
    /// <param name="run">Scanners of the run asking to conclude, or null for the current run</param>
    private async Task FinalizationAsync(List<INetworkScanner>? run)
    {
        Log.Debug("Finalizing network searches");

        var sendResult = false;
        ConcurrentDictionary<string, NetworkScanResult> results;
        Func<ConcurrentDictionary<string, NetworkScanResult>, Task>? sendResultsAsync;

        // The same lock guards StoreResultHandler, so no result is added between reading the
        // collected results and swapping in a new dictionary.
        lock (scannerLocker)
        {
            if (run != null && !ReferenceEquals(run, scanners))
            {
                return;
            }

            if (IsScanningInProgress())
            {
                StopScanning();
            }

            // Only the first caller gets sendResult set; later timeout or completion calls see
            // isFinalized and send nothing.
            sendResult = !isFinalized;
            isFinalized = true;
            sendResultsAsync = onFinished;
            results = networkInfo;

            Log.Debug($"Finalizing network search: found {results.Count} results");

            foreach (var kv in results)
            {
                Log.Debug($"Final results: {kv}");
            }

            // A fresh dictionary is created so the one handed to the callback is not cleared by a
            // later scan.
            networkInfo = new();
        }

        // The callback is awaited outside the lock so it cannot block scanners that are still
        // storing results.
        if (sendResult && sendResultsAsync != null)
        {
            await sendResultsAsync(results).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Logger
    /// </summary>
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType);
}
