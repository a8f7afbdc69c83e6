/*
 * Reports whether an inventory search can be started, and lists the protocol adapter configs found
 * unavailable.
 */
using System.Collections.Generic;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Definitions;

namespace Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities
{
    public class InventoryCheckSearchResult
    {
        public bool CanBestarted { get; set; }

        public IEnumerable<InventoryReportProtocolAdapterConfig> UnavailableProtocolAdapters { get; set; }
    }
}
