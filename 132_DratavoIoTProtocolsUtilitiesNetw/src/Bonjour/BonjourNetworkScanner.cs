/*
 * Implements INetworkScanner over Bonjour. It runs BonjourDiscoverer with a 10-second resolve over
 * every service found, then asks the ARP helper about each discovered IP to build
 * NetworkScanResult entries. A per-instance semaphore serialises scans. A scan that arrives while
 * another runs cancels the running one and waits for it to end. _isInProgress and
 * _cancellationTokenSource are shared with CancelScan and IsScanningInProgress.
 */
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Common.NetworkInventory;
using Dratavo.IoT.Protocols.Utilities.NetworkLocator.Onvif.Models;

namespace Dratavo.IoT.Protocols.Utilities.NetworkLocator.Bonjour;

public class BonjourNetworkScanner : INetworkScanner
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    private readonly SemaphoreSlim _syncObj = new SemaphoreSlim(1, 1);
    private bool _isInProgress = false;
    private readonly bool usePInvokeForArp;

    public BonjourNetworkScanner(bool usePInvokeForArp)
    {
        this.usePInvokeForArp = usePInvokeForArp;
    }

    private CancellationTokenSource _cancellationTokenSource;

    public async Task<List<NetworkScanResult>> RunScanAsync()
    {
        // If the lock is busy and a scan is marked running, that scan is cancelled first. The call
        // then waits for the lock rather than giving up.
        if (!await _syncObj.WaitAsync(0))
        {
            if (_isInProgress)
            {
                CancelScan();
            }

            await _syncObj.WaitAsync();
        }

        try
        {
            _isInProgress = true;
            _cancellationTokenSource = new CancellationTokenSource();
            // The discoverer's lock is process-wide, so a discovery started elsewhere makes this
            // return an empty list.
            List<DiscoveryDevice> serviceDetails = await BonjourDiscoverer.DiscoverServicesAsync(10,null,_cancellationTokenSource.Token);
            var networkScanResults = new List<NetworkScanResult>(serviceDetails.Count);

            foreach (var serviceDetail in serviceDetails)
            {
                // Only the model comes from Bonjour. Host name, MAC address and manufacturer come
                // from the ARP lookup.
                var ip = serviceDetail.Address.ToString(); 
                var arpInfo = await NetworkScannerHelper.GetArpInfoAsync(ip,usePInvokeForArp).ConfigureAwait(false);
                var result = new NetworkScanResult
                {
                    Ip = ip,
                    Model = serviceDetail.Model,
                    Timestamp = DateTimeOffset.UtcNow,
                    HostName = arpInfo.HostName,
                    MacAddress = arpInfo.MacAddress,
                    Manufacturer = arpInfo.Manufacturer
                };
                Log.Debug($"Network inventory search result for Bonjour: {result}");
                networkScanResults.Add(result);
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
        // The flag clears at once, before the cancelled scan has unwound and released the lock.
        _isInProgress = false;
    }

    public bool IsScanningInProgress()
    {
        return _isInProgress;
    }
}
