/*
 * Runs a ten-second Bonjour discovery and turns each found device into a NetworkScanResult. The
 * model comes from Bonjour, while host name, MAC and manufacturer come from an ARP lookup. A
 * per-instance semaphore serialises scans. A new call that finds a scan running cancels it and
 * waits for it to finish, so the newest request takes over.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.NetworkInventory;

namespace Dratavo.Connect.Protocols.Utilities.NetworkLocator.Bonjour;

public class BonjourNetworkScanner : INetworkScanner
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType);

    private readonly bool usePInvokeForArp;
    private bool _isInProgress;
    private CancellationTokenSource? _cancellationTokenSource;
    private readonly SemaphoreSlim _syncObj = new(1, 1);

    public BonjourNetworkScanner(bool usePInvokeForArp)
    {
        this.usePInvokeForArp = usePInvokeForArp;
    }

    public async Task<List<NetworkScanResult>> RunScanAsync()
    {
        if (!await _syncObj.WaitAsync(0))
        {
            if (_isInProgress)
            {
                // The cancelled discovery returns an empty list, and its finally block releases
                // the semaphore awaited below.
                CancelScan();
            }
            await _syncObj.WaitAsync();
        }

        try
        {
            _isInProgress = true;
            // A fresh token source is created for each run, so CancelScan only affects the current
            // scan.
            _cancellationTokenSource = new CancellationTokenSource();
            // This may return an empty list if another instance holds the discoverer's static
            // lock.
            var discoveryDevices = await BonjourDiscoverer.DiscoverServicesAsync(10, cancellationToken: _cancellationTokenSource.Token);
            var networkScanResults = new List<NetworkScanResult>(discoveryDevices.Count);

            foreach (var discoveryDevice in discoveryDevices)
            {
                var ip = discoveryDevice.Address.ToString();
                // ARP lookups run one after another, so the total time grows with the number of
                // devices found.
                var arpInfo = await NetworkScannerHelper.GetArpInfoAsync(ip, usePInvokeForArp).ConfigureAwait(false);

                var networkScanResult = new NetworkScanResult
                {
                    Ip = ip,
                    Model = discoveryDevice.Model,
                    Timestamp = DateTimeOffset.UtcNow,
                    HostName = arpInfo.HostName,
                    MacAddress = arpInfo.MacAddress,
                    Manufacturer = arpInfo.Manufacturer
                };

                Log.Debug($"Network inventory search result for Bonjour: {networkScanResult}");
                networkScanResults.Add(networkScanResult);
            }

            return networkScanResults;
        }
        finally
        {
            _isInProgress = false;
            _syncObj.Release();
        }

    }

    public void CancelScan()
    {
        _cancellationTokenSource?.Cancel();
        // The flag is cleared right away, even though the cancelled run clears it again in its
        // finally block.
        _isInProgress = false;
    }

    public bool IsScanningInProgress()
    {
        return _isInProgress;
    }
}
