/*
 * Contract for a network scanner that can start a scan, cancel it, and report whether one is
 * running.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Connect.Common.NetworkInventory;

namespace Dratavo.Connect.Protocols.Utilities.NetworkLocator;

public interface INetworkScanner
{
    /// <summary>
    /// Runs network scan.
    /// </summary>
    Task<List<NetworkScanResult>> RunScanAsync();

    void CancelScan();
    bool IsScanningInProgress();
}
