/*
 * Pings a fixed list of hosts in parallel, at most maxParallelScans at a time, each with a limit
 * of timeoutPerHost milliseconds. Each successful reply becomes a result built from an ARP lookup
 * on the replying address. RunScanAsync creates a token source under syncObj that every ping of
 * the run reads, and CancelScan signals it. When the run completes, the run that still owns the
 * source finishes the scan by cancelling, disposing and clearing it. A run superseded by a newer
 * call only disposes its own source.
 */
using System.Net.NetworkInformation;
using System.Text;
using Dratavo.Connect.Common.Concurrency;
using Dratavo.Connect.Common.Logging;
using NetworkScanResult = Dratavo.Connect.Common.NetworkInventory.NetworkScanResult;

namespace Dratavo.Connect.Protocols.Utilities.NetworkLocator.Ping;

public class ConcurrentPingNetworkScanner : INetworkScanner
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType);
    private readonly List<string> hosts;
    private readonly int timeoutPerHost;
    private readonly int maxParallelScans;
    private readonly bool usePInvokeForArp;
    private bool isInProgress;
    /// <summary>
    /// A six-byte ASCII payload, shared by every ping and only read.
    /// </summary>
    private readonly byte[] pingBodyBuffer = Encoding.ASCII.GetBytes("hi all");
    private readonly PingOptions pingOptions;
    private CancellationTokenSource? cancellationTokenSource;

    private object syncObj = new object();

    public ConcurrentPingNetworkScanner(List<string> hosts, int timeoutPerHost, int maxParallelScans, bool usePInvokeForArp)
    {
        this.hosts = hosts;
        this.timeoutPerHost = timeoutPerHost;
        this.maxParallelScans = maxParallelScans;
        this.usePInvokeForArp = usePInvokeForArp;
        // Time-to-live of 32 hops, with the do-not-fragment flag set.
        this.pingOptions = new PingOptions(32, true);
    }

    public bool IsScanningInProgress()
    {
        return isInProgress;
    }

    /// <summary>
    /// Yields a list of zero or one result so it fits the coalescing helper. A non-success reply, a
    /// cancellation or any other exception all end in an empty list, so one host's failure stays
    /// inside its own call.
    /// </summary>
    private async Task<List<NetworkScanResult>> ExecutePingForSingleHostAsync(string host, int timeout)
    {
        Log.Debug($"{nameof(ExecutePingForSingleHostAsync)}: Start pinging {host} with {timeout}ms timeout...");

        try
        {
            using var ping = new System.Net.NetworkInformation.Ping();
            // Once cancelled, the token only stops Task.Run from starting the delegate. A ping
            // already sent still runs until its reply or the timeout.
            PingReply pingReply = await Task.Run(
                    async () => await ping.SendPingAsync(host, timeout, this.pingBodyBuffer, this.pingOptions).ConfigureAwait(false),
                    cancellationTokenSource!.Token)
                .ConfigureAwait(false);

            if (pingReply.Status != IPStatus.Success)
            {
                Log.Debug($"Ping reply for {host} was {pingReply.Status}");
                return new List<NetworkScanResult>();
            }

            // The result comes entirely from the ARP lookup on the address that replied.
            var networkScanResult = await NetworkScannerHelper.GetArpInfoAsync(pingReply.Address.ToString(), this.usePInvokeForArp)
                .ConfigureAwait(false);
            return new List<NetworkScanResult> { networkScanResult };
        }
        catch (TaskCanceledException)
        {
            Log.Info($"Ping scan cancelled for {host}");
        }
        catch (Exception e)
        {
            Log.Error($"Error occurred while pinging {host}", e);
        }

        return new List<NetworkScanResult>();
    }

    private void FinishScan()
    {
        lock (this.syncObj)
        {
            this.CancelScan();

            // The lock re-enters here because RunScanAsync already holds it when it calls
            // FinishScan. CancelScan runs first, so the flag is cleared and the token is signalled
            // before the source is disposed and set to null.
            if (cancellationTokenSource is not null)
            {
                this.cancellationTokenSource.Dispose();
                this.cancellationTokenSource = null;
            }

            Log.Debug("ConcurrentPingNetworkScanner.ExecutePingForSingleHostAsync finished");
        }
    }

    /// <summary>
    /// The token source is replaced under the lock, and a run finishes only the scan state it
    /// started, so a scan that overlapped a newer one leaves the newer one running.
    /// </summary>
    public async Task<List<NetworkScanResult>> RunScanAsync()
    {
        Log.Debug(
            $"{nameof(RunScanAsync)} with params: {nameof(maxParallelScans)} = {maxParallelScans}, {nameof(timeoutPerHost)} = {timeoutPerHost}");

        CancellationTokenSource runTokenSource;
        lock (this.syncObj)
        {
            if (this.isInProgress)
            {
                this.CancelScan();
            }

            this.isInProgress = true;
            this.cancellationTokenSource = runTokenSource = new CancellationTokenSource();
        }

        var allScanResult = await ConcurrencyHelper.RunInParallelAndCoalesceResultsAsync(this.hosts,
                host => { return this.ExecutePingForSingleHostAsync(host, this.timeoutPerHost); }, this.maxParallelScans)
            .ConfigureAwait(false);

        Log.Info($"Found {allScanResult.Count} devices with ping scan");

        lock (this.syncObj)
        {
            // Example: run A is superseded by run B, so the field now points at B's source. A then
            // takes the else branch and disposes only its own source, leaving B's state untouched.
            if (ReferenceEquals(this.cancellationTokenSource, runTokenSource))
            {
                this.FinishScan();
            }
            else
            {
                runTokenSource.Dispose();
            }
        }

        // Returns whatever hosts answered, even when the run was cancelled part way.
        return allScanResult;
    }

    public void CancelScan()
    {
        Log.Debug("ConcurrentPingNetworkScanner.CancelScan");
        lock (this.syncObj)
        {
            if (!this.isInProgress)
            {
                return;
            }

            this.isInProgress = false;
            if (this.cancellationTokenSource is not null) { this.cancellationTokenSource.Cancel(); }
        }
    }
}
