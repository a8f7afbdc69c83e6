/*
 * Contract for a scanner that runs, cancels and reports network-device inventory scans.
 */
using Dratavo.IoT.Common.NetworkInventory;

namespace Dratavo.IoT.Protocols.Utilities.NetworkLocator
{
    public interface INetworkScanner
    {
        Task<List<NetworkScanResult>> RunScanAsync();
        
        void CancelScan();
        
        bool IsScanningInProgress();
    }
}
