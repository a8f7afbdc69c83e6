/*
 * Result of starting an inventory search: whether it started and was confirmed, its duration in
 * seconds, the report name and per-protocol-adapter warnings.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities
{
    public class InventoryStartSearchResult
    {
        public int DurationSeconds { get; set; }

        public bool IsStarted { get; set; }

        public bool IsStartConfirmed { get; set; }

        public string ReportName { get; set; }

        public IEnumerable<InventoryReportWarning> ProtocolAdaptersWarnings { get; set; }
    }
}
