/*
 * Tracks one protocol adapter's part in an inventory search: its ids, scanned range, state, result
 * data and duration.
 */
using Dratavo.Connect.Common.NetworkInventory;

namespace Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities
{
    public class InventoryReportSearchPaInfo
    {
        public int PaId { get; set; }

        public string PaInternalId { get; set; }

        public string Protocol2PaInternalId { get; set; }

        public InventoryReportSearchPaStates State { get; set; }

        public string Range { get; set; }

        public NetworkScanResultContainer ResultData { get; set; }

        public int PaDuration { get; set; }

        /// <summary>
        /// Busy counts as final here along with the two finished states, NotAvailable and
        /// ResponseTimeout; every other state gives false.
        /// </summary>
        public bool IsFinalState => State == InventoryReportSearchPaStates.Busy
            || State == InventoryReportSearchPaStates.FinishedSuccessful
            || State == InventoryReportSearchPaStates.FinishedFailed
            || State == InventoryReportSearchPaStates.NotAvailable
            || State == InventoryReportSearchPaStates.ResponseTimeout;
    }
}
