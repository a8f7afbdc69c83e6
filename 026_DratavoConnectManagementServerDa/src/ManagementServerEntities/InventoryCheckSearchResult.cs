/*
 * Reports whether an inventory check can start and which protocol adapter configurations are
 * unavailable.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities
{
    public class InventoryCheckSearchResult
    {
        public bool CanBestarted { get; set; }
        public IEnumerable<InventoryReportProtocolAdapterConfig> UnavailableProtocolAdapters { get; set; }
    }
}
