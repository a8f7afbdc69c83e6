/*
 * Runs a ping, an ONVIF and a Bonjour scanner at the same time over one address list, merges their
 * results per IP address and hands the merged set to a callback exactly once per run.
 * StartScanning cancels any earlier run, builds the address list, arms a one-shot timeout timer
 * and starts the scanners in the background. Finalization happens when all scanners have returned
 * or when the timer fires, whichever comes first. All shared state (scanner list, result
 * dictionary, callback, finalized flag, timer) is read and written under scannerLocker.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.NetworkInventory;
using Dratavo.Connect.Protocols.Utilities.NetworkLocator.Bonjour;
using Dratavo.Connect.Protocols.Utilities.NetworkLocator.Onvif;
using Dratavo.Connect.Protocols.Utilities.NetworkLocator.Ping;
using System.Collections.Concurrent;
using System.Reflection;

namespace Dratavo.Connect.Protocols.Utilities.NetworkLocator;

/// <summary>
/// The <see cref="NetworkScannerProcessor"/> orchestrates network scans using different network scan methods on the given network range
/// </summary>
public class NetworkScannerProcessor
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// The search id
    /// </summary>
    public string SearchId { get; }

    /// <summary>
    /// The scan timeout timer
    /// </summary>
    private System.Threading.Timer scanTimeoutTimer;

    /// <summary>
    /// The lock object
    /// </summary>
    private readonly object scannerLocker = new object();

    /// <summary>
    /// The callback to execute when search finished
    /// </summary>
    private Func<ConcurrentDictionary<string, NetworkScanResult>, Task> onFinished;

    /// <summary>
    /// Whether search is finalized or not
    /// </summary>
    private bool isFinalized;

    /// <summary>
    /// The scanned and filtered results
    /// </summary>
    private ConcurrentDictionary<string, NetworkScanResult> networkInfo = new ConcurrentDictionary<string, NetworkScanResult>();

    /// <summary>
    /// Scanner instances
    /// </summary>
    private List<INetworkScanner> scanners;

    /// <summary>
    /// Initializes a new instance of the <see cref="NetworkScannerProcessor"/> class.
    /// </summary>
    public NetworkScannerProcessor(string searchId)
    {
        SearchId = searchId;
    }

    /// <summary>
    /// Starts network scanning
    /// </summary>
    public void StartScanning(
        string inputRange,
        int timeoutMSec,
        int pingTimeoutMSec,
        int parallelScansCount,
        string gatewayIp,
        Func<ConcurrentDictionary<string, NetworkScanResult>, Task> onFinished,
        bool usePInvokeForArp)
    {
        Log.Debug($"{nameof(StartScanning)} with params: {nameof(inputRange)} = {inputRange}, {nameof(timeoutMSec)} = {timeoutMSec}, {nameof(pingTimeoutMSec)} = {pingTimeoutMSec}, {nameof(parallelScansCount)} = {parallelScansCount}, {nameof(gatewayIp)} = {gatewayIp}");

        // Cancels the previous run's scanners and timer first. Below, the scanner list is replaced
        // with a new instance, so the old run's late results and finalization fail their reference
        // check and are dropped.
        StopScanning();
        var ipList = new List<string>();

        // If the range string is empty or holds only delimiters, the gateway branch below is used
        // instead.
        var rangeList = inputRange.Split(NetworkInventoryConstants.RangeDelimiters, StringSplitOptions.RemoveEmptyEntries);
        if (rangeList.Any())
        {
            foreach (string range in rangeList)
            {
                var ipRange = IpAddressUtilities.GetIpAddresses(range);
                ipList.AddRange(ipRange.Select(ip => ip.ToString()));
            }
        }
        else
        {
            var gateway = gatewayIp.Split(new[] { '.' });

            for (int i = 0; i < 256; ++i)
            {
                ipList.Add($"{gateway[0]}.{gateway[1]}.{gateway[2]}.{i}");
            }
        }

        List<INetworkScanner> runScanners;
        lock (scannerLocker)
        {
            networkInfo.Clear();

            this.onFinished = onFinished;
            isFinalized = false;

            // A period of -1 makes the timer fire only once, timeoutMSec after the start, even if
            // the scanners have not finished.
            scanTimeoutTimer = new System.Threading.Timer(TimeoutTimerHandlerAsync, null, timeoutMSec, -1);
            // The same list instance is kept in a local so that later completions can tell by
            // reference whether this run is still current. StopScanning nulls entries but keeps
            // the instance, so a stopped run still counts as current.
            scanners = runScanners = new List<INetworkScanner>
            {
                new ConcurrentPingNetworkScanner(ipList, pingTimeoutMSec, parallelScansCount, usePInvokeForArp),
                new OnvifNetworkScanner(parallelScansCount, usePInvokeForArp),
                new BonjourNetworkScanner(usePInvokeForArp)
            };
        }
        // Fire and forget: StartScanning returns at once, and the results arrive only through
        // onFinished.
        Task.Run(
            async () =>
            {
                await Task.WhenAll(
                    runScanners.Select(async scanner =>
                    {
                        var results = await scanner.RunScanAsync().ConfigureAwait(false);
                        lock (scannerLocker)
                        {
                            // A run replaced by a newer StartScanning stores nothing into it.
                            if (results.Any() && ReferenceEquals(scanners, runScanners))
                            {
                                // Merges one scanner's batch as soon as it returns, so a timeout
                                // can still report what the faster scanners found.
                                StoreResultHandler(results);
                            }
                        }
                    }))
                    .ConfigureAwait(false);

                // Runs after every scanner has returned; if the timer already finalized, this call
                // finds isFinalized set and skips the callback. A replaced run does not finalize.
                await FinalizationAsync(runScanners).ConfigureAwait(false);
            });
    }

    /// <summary>
    /// Stops network scanning
    /// </summary>
    public void StopScanning()
    {
        Log.Debug($"{nameof(StopScanning)}");

        lock (scannerLocker)
        {
            if (scanTimeoutTimer != null)
            {
                // Disposing stops a timeout that has not fired yet from finalizing this run.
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
                        // Cancelled entries are set to null rather than removed, so the list
                        // instance stays the same for the reference checks in StartScanning and
                        // FinalizationAsync.
                        scanners[i] = null;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Whether the network scanning is in progress
    /// </summary>
    public bool IsScanningInProgress()
    {
        lock (scannerLocker)
        {
            // Returns false once StopScanning has nulled every entry, even if a cancelled scan is
            // still unwinding.
            return scanners != null && scanners.Any(s => s != null && s.IsScanningInProgress());
        }
    }

    /// <summary>
    /// The handler of scanTimeoutTimer timeout event
    /// </summary>
    private async void TimeoutTimerHandlerAsync(object state)
    {
        Log.Debug($"{nameof(TimeoutTimerHandlerAsync)}");
        // The handler is async void, so no caller can observe its exceptions. Failures are logged
        // here and every scanner is cancelled.
        try
        {
            await FinalizationAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Error(nameof(TimeoutTimerHandlerAsync), ex);
            StopScanning();
        }
    }

    /// <summary>
    /// Stores the results
    /// </summary>
    /// <param name="networkScanResults">The results</param>
    private void StoreResultHandler(IEnumerable<NetworkScanResult> networkScanResults)
    {
        // Any failure while merging is logged and cancels all scanners. Results already stored are
        // kept for finalization.
        try
        {
            lock (scannerLocker)
            {
                foreach (var networkScanResult in networkScanResults)
                {
                    if (networkScanResult != null)
                    {
                        // Combining scanner by the data they can provide.. (e.g. bonjour scanner provides us manufacturer/model data)
                        if (networkInfo.ContainsKey(networkScanResult.Ip))
                        {
                            // When a second scanner reports the same IP, each field already
                            // holding a non-empty value wins, empty fields take the new value, and
                            // Timestamp always takes the newer report. For example, an existing
                            // ping result with no Manufacturer, followed by a Bonjour result with
                            // one, yields a merged entry carrying that Manufacturer.
                            var result = new NetworkScanResult();

                            networkInfo.TryGetValue(networkScanResult.Ip, out var existingResult);
                            if (existingResult != null)
                            {
                                result.HostName = string.IsNullOrEmpty(existingResult.HostName) ? networkScanResult.HostName : existingResult.HostName;
                                result.Ip = string.IsNullOrEmpty(existingResult.Ip) ? networkScanResult.Ip : existingResult.Ip;
                                result.MacAddress = string.IsNullOrEmpty(existingResult.MacAddress) ? networkScanResult.MacAddress : existingResult.MacAddress;
                                result.Manufacturer = string.IsNullOrEmpty(existingResult.Manufacturer) ? networkScanResult.Manufacturer : existingResult.Manufacturer;
                                result.Model = string.IsNullOrEmpty(existingResult.Model) ? networkScanResult.Model : existingResult.Model;
                                result.ProtocolAdapter = string.IsNullOrEmpty(existingResult.ProtocolAdapter) ? networkScanResult.ProtocolAdapter : existingResult.ProtocolAdapter;
                                result.Timestamp = networkScanResult.Timestamp;
                            }
                            else
                            {
                                // An entry stored as null is replaced outright by the new report.
                                result = networkScanResult;
                            }

                            Log.Debug($"Storing result: {result}");
                            networkInfo[networkScanResult.Ip] = result;
                        }
                        else
                        {
                            networkInfo.TryAdd(networkScanResult.Ip, networkScanResult);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(nameof(StoreResultHandler), ex);
            StopScanning();
        }
    }

    /// <summary>
    /// Finalizes the network search and invokes onFinished callback if it's still active
    /// </summary>
    private async Task FinalizationAsync(List<INetworkScanner> run = null)
    {
        Log.Debug("Finalizing network searches");

        bool finalize = false;
        ConcurrentDictionary<string, NetworkScanResult> packedResults;
        Func<ConcurrentDictionary<string, NetworkScanResult>, Task> onFinishedLocal;
        lock (scannerLocker)
        {
            // Calls made after all scanners finish pass their run's list and exit if a newer
            // StartScanning has replaced it. The timer passes null and skips this check.
            if (run != null && !ReferenceEquals(run, scanners))
            {
                return;
            }

            // On timeout the scanners may still be running, so they are cancelled before the
            // results are taken.
            if (IsScanningInProgress())
            {
                StopScanning();
            }

            // Ensures the callback fires at most once per run: the second caller (timer or
            // completion) sees isFinalized already set.
            finalize = !isFinalized;
            isFinalized = true;
            onFinishedLocal = onFinished;

            packedResults = networkInfo;
            Log.Debug($"Finalizing network search: found {packedResults.Count} results");
            foreach (var result in packedResults)
            {
                Log.Debug($"Final results: {result}");
            }

            // The results go to the callback and a fresh dictionary takes their place, so anything
            // stored afterwards does not change the set that was handed over.
            networkInfo = new ConcurrentDictionary<string, NetworkScanResult>();
        }

        // The callback is awaited outside the lock, because await cannot appear inside a lock
        // block and other callers must not wait on it.
        if (finalize && onFinishedLocal != null)
        {
            await onFinishedLocal(packedResults).ConfigureAwait(false);
        }
    }
}
