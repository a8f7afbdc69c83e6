/*
 * Pings every configured host with bounded concurrency and, for each host that answers, looks up
 * its ARP entry to form one scan result, merging the per-host lists. RunScanAsync and CancelScan
 * share the in-progress flag and the current cancellation source under syncObj. Starting a scan
 * while one runs cancels the older one. Whichever run still owns the source at the end clears the
 * state.
 */
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using Dratavo.IoT.Common.Concurrency;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Common.NetworkInventory;

namespace Dratavo.IoT.Protocols.Utilities.NetworkLocator.Ping;

public class ConcurrentPingNetworkScanner : INetworkScanner
{
    private readonly List<string> hosts;
    private readonly int timeoutPerHost;
    private readonly int maxParallelScans;
    private readonly bool usePInvokeForArp;
    private bool isInProgress;
    private readonly PingOptions pingOptions;
    private CancellationTokenSource? cancellationTokenSource;
    private object syncObj = new();
    private readonly byte[] pingBodyBuffer = Encoding.ASCII.GetBytes("hi all");

    private static ILogWrapper Log { get; } = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()?.DeclaringType);

    public ConcurrentPingNetworkScanner(List<string> hosts, int timeoutPerHost, int maxParallelScans, bool usePInvokeForArp)
    {
        this.hosts = hosts;
        this.timeoutPerHost = timeoutPerHost;
        this.maxParallelScans = maxParallelScans;
        this.usePInvokeForArp = usePInvokeForArp;
        // Time-to-live of 32 hops, with the don't-fragment flag set.
        this.pingOptions = new PingOptions(32, true);
    }

    public bool IsScanningInProgress() => this.isInProgress;

    private async Task<List<NetworkScanResult>> ExecutePingForSingleHostAsync(string host, int timeout)
    {
        Log.Debug($"{nameof(this.ExecutePingForSingleHostAsync)}: Start pinging {host} with {timeout}ms timeout...");

        try
        {
            using var ping = new System.Net.NetworkInformation.Ping();
            var pingTask = async () => await ping.SendPingAsync(host, timeout, this.pingBodyBuffer, this.pingOptions).ConfigureAwait(false);
            // The token is only checked before the task starts. If the scan is already cancelled,
            // awaiting throws TaskCanceledException. A ping that was already sent runs until its
            // own timeout.
            var pingReply = await Task.Run(pingTask, this.cancellationTokenSource!.Token).ConfigureAwait(false);
            if (pingReply.Status != IPStatus.Success)
            {
                Log.Debug($"Ping reply for {host} was {pingReply.Status}");
                return new List<NetworkScanResult>();
            }

            // Uses the reply's address, so a host given by name is looked up by its resolved IP.
            var res = await NetworkScannerHelper.GetArpInfoAsync(pingReply.Address.ToString(), this.usePInvokeForArp).ConfigureAwait(false);
            return new List<NetworkScanResult>
            {
                res
            };
        }
        catch (TaskCanceledException)
        {
            Log.Info($"Ping scan cancelled for {host}");
        }
        catch (Exception ex)
        {
            Log.Error($"Error occurred while pinging {host}", ex);
        }

        // Failures and cancellations give an empty list, so one bad host never faults the parallel
        // run.
        return new List<NetworkScanResult>();
    }

    /// <summary>
    /// Runs with syncObj already held by RunScanAsync. Monitor locks are re-entrant, so neither
    /// this lock nor the one in CancelScan blocks.
    /// </summary>
    private void FinishScan()
    {
        lock (this.syncObj)
        {
            this.CancelScan();

            if (this.cancellationTokenSource != null)
            {
                this.cancellationTokenSource.Dispose();
                this.cancellationTokenSource = null;
            }

            Log.Debug($"{nameof(ConcurrentPingNetworkScanner)}.{nameof(this.ExecutePingForSingleHostAsync)} finished");
        }
    }

    public async Task<List<NetworkScanResult>> RunScanAsync()
    {
        Log.Debug($"{nameof(this.RunScanAsync)} with params: {nameof(this.maxParallelScans)} = {this.maxParallelScans}, {nameof(this.timeoutPerHost)} = {this.timeoutPerHost}");

        lock (this.syncObj)
        {
            if (this.isInProgress)
            {
                this.CancelScan();
            }

            this.isInProgress = true;
            this.cancellationTokenSource = new CancellationTokenSource();
        }

        // Captured so that, after the awaits, this run can tell whether a newer scan has replaced
        // the field with its own source.
        var runTokenSource = this.cancellationTokenSource;

        var result = await ConcurrencyHelper.RunInParallelAndCoalesceResultsAsync(this.hosts, host =>
            this.ExecutePingForSingleHostAsync(host, this.timeoutPerHost), this.maxParallelScans).ConfigureAwait(false);

        Log.Info($"Found {result.Count} devices with ping scan");

        lock (this.syncObj)
        {
            // If a newer scan took over, its flag and source are left alone and only this run's
            // source is disposed.
            if (ReferenceEquals(this.cancellationTokenSource, runTokenSource))
            {
                this.FinishScan();
            }
            else
            {
                runTokenSource.Dispose();
            }
        }

        return result;
    }

    /// <summary>
    /// Cancel the scan.
    /// </summary>
    public void CancelScan()
    {
        Log.Debug($"{nameof(ConcurrentPingNetworkScanner)}.{nameof(this.CancelScan)}");

        lock (this.syncObj)
        {
            // Nothing to do when no scan is running or it was already cancelled.
            if (!this.isInProgress)
            {
                return;
            }

            this.isInProgress = false;
            this.cancellationTokenSource?.Cancel();
        }
    }
}
