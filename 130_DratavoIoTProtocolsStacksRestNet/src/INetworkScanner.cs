/*
 * Contract for a network scanner that runs an asynchronous scan returning results, can cancel it,
 * and reports whether one is running.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.IoT.NetStandardCommon.NetworkInventory;

namespace Dratavo.IoT.Protocols.Stacks.Rest.NetworkLocator
{
    public interface INetworkScanner
    {
        Task<List<NetworkScanResult>> RunScanAsync();
        void CancelScan();
        bool IsScanningInProgress();
    }
}
