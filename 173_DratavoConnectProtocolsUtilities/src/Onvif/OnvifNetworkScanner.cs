/*
 * Discovers ONVIF devices for every unicast address the helper reports. The per-address probes run
 * in parallel, at most parallelScansCount at once, and each result then gets its host name, MAC
 * address and manufacturer from an ARP lookup, one result at a time. RunScanAsync and CancelScan
 * share the in-progress flag and the current token source, and change them only under syncObj.
 * Starting a scan while one runs cancels the older scan first. Any failure or cancellation makes
 * RunScanAsync return an empty list rather than throw.
 */
using System.Net.Sockets;
using NetworkScanResult = Dratavo.Connect.Common.NetworkInventory.NetworkScanResult;
using Dratavo.Connect.Common.Concurrency;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Protocols.Utilities.NetworkLocator.Onvif;

public class OnvifNetworkScanner : INetworkScanner
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType);

    private readonly int parallelScansCount;
    private readonly bool usePInvokeForArp;
    private bool isInProgress;
    private readonly object syncObj = new object();
    private CancellationTokenSource? cancellationTokenSource;

    public OnvifNetworkScanner(int parallelScansCount, bool usePInvokeForArp)
    {
        this.parallelScansCount = parallelScansCount;
        this.usePInvokeForArp = usePInvokeForArp;
    }

    public async Task<List<NetworkScanResult>> RunScanAsync()
    {
        lock (this.syncObj)
        {
            if (this.isInProgress)
            {
                this.CancelScan();
            }

            this.isInProgress = true;
            this.cancellationTokenSource = new CancellationTokenSource();
        }

        // The token is captured so the finally block can later tell whether this run still owns
        // the token source or a newer run has replaced it.
        var cancellationToken = this.cancellationTokenSource.Token;

        try
        {
            var discoveredDevices = await ConcurrencyHelper.RunInParallelAndCoalesceResultsAsync(NetworkScannerHelper.GetAllUnicastIpAddresses(),
                    async unicastIpAddress => { return await DiscoverForUnicastAddressAsync(unicastIpAddress, cancellationToken).ConfigureAwait(false); },
                    this.parallelScansCount)
                .ConfigureAwait(false);

            foreach (var networkScanResult in discoveredDevices)
            {
                var arpInfo = await NetworkScannerHelper.GetArpInfoAsync(networkScanResult.Ip, this.usePInvokeForArp)
                    .ConfigureAwait(false);

                networkScanResult.HostName = arpInfo.HostName;
                networkScanResult.MacAddress = arpInfo.MacAddress;
                networkScanResult.Manufacturer = arpInfo.Manufacturer;
                Log.Debug($"Network inventory search result for ONVIF: {networkScanResult}");
            }

            return discoveredDevices;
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
            lock (this.syncObj)
            {
                // CancellationToken equality compares the underlying source, so only the run that
                // still owns it clears the flag. If run A is superseded by run B, A's finally sees
                // a different source and leaves B marked as in progress.
                if (this.cancellationTokenSource?.Token == cancellationToken)
                {
                    this.isInProgress = false;
                }
            }
        }

        // Reached only after a caught exception, so any results found before a cancellation or
        // error, including during the ARP loop, are dropped.
        return new List<NetworkScanResult>();
    }

    /// <summary>
    /// Maps each probed device to a result stamped with the current UTC time. Cancellation is
    /// rethrown so it ends the whole scan. Disposed-object and socket errors give an empty list for
    /// this address only. Any other exception is logged as a warning and rethrown.
    /// </summary>
    private static async Task<List<NetworkScanResult>> DiscoverForUnicastAddressAsync(string unicastAddress, CancellationToken cancellationToken)
    {
        try
        {
            Log.Debug($"Starting ONVIF scan for {unicastAddress}");
            var devices = await OnvifSearchProber.SearchWithProbeAsync(1, cancellationToken).ConfigureAwait(false);

            Log.Debug($"Found {devices.Count} ONVIF devices using unicast address {unicastAddress}");
            return devices.Select(discoveredDevice => new NetworkScanResult
            {
                Ip = discoveredDevice.Address.ToString(),
                Timestamp = DateTimeOffset.UtcNow,
                Model = discoveredDevice.Model,
            }).ToList();
        }
        catch (TaskCanceledException)
        {
            Log.Debug($"Cancelling scan on {unicastAddress}");
            throw;
        }
        catch (ObjectDisposedException e)
        {
            Log.Debug("Error while cancelling scan", e);
        }
        catch (SocketException e)
        {
            Log.Debug($"Error while discovering on {unicastAddress}", e);
        }
        catch (Exception ex)
        {
            Log.Warn($"Error while discovering with address {unicastAddress}", ex);
            throw;
        }

        return new List<NetworkScanResult>();
    }

    public void CancelScan()
    {
        Log.Debug("Cancelling ONVIF Scan");

        lock (this.syncObj)
        {
            // Does nothing when no scan is marked in progress. Otherwise the flag is cleared
            // before the token is signalled, so IsScanningInProgress reports false at once.
            if (!this.isInProgress)
            {
                return;
            }

            this.isInProgress = false;
            this.cancellationTokenSource?.Cancel();
            Log.Debug("Cancelling ONVIF Scan");
            if (this.cancellationTokenSource is not null) { this.cancellationTokenSource.Cancel(); }
        }
    }

    public bool IsScanningInProgress()
    {
        lock (this.syncObj)
        {
            return this.isInProgress;
        }
    }
}
