using System;
using System.Collections.Generic;

namespace Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities
{
    /// <summary>
    /// A inventory report is used to do a full inventory scan. Each report has a list of adapter+configurations(which IPs to scan with which adapter) to do the scan.
    ///
    /// Then the scan updates Inventory (a list of devices) and InventoryReportDevice (a list of devices found in 1 scan) tables..
    ///
    /// One report can be scanned multiple times, with different adapter+configurations. For each scan, we save the timestamp of the scan and when it was completed.
    ///
    /// The scan runs in a background job. The scan is marked as successful once all adapters report success, otherwise the report is updated to a failure.
    /// </summary>
    public class InventoryReport : IDatabaseEntity
    {
        /// <summary>
        /// Upper length limit for Name.
        /// </summary>
        public const int NameMaxLength = 250;

        public int      Id               { get; set; }
        public string   Name             { get; set; }
        /// <summary>
        /// Previous pair keeps the last scan's times when a new scan starts, so both runs can be
        /// compared.
        /// </summary>
        public DateTimeOffset? PreviousSearchStartedAt   { get; set; }
        public DateTimeOffset? PreviousSearchFinishedAt  { get; set; }
        public DateTimeOffset? LastSearchStartedAt   { get; set; }
        public DateTimeOffset? LastSearchFinishedAt  { get; set; }
        public DateTimeOffset? LastUpdatedTime   { get; set; } // this record updated time
        /// <summary>
        /// Adapter selections and warnings start as empty lists, never null.
        /// </summary>
        public virtual ICollection<InventoryReportProtocolAdapterConfig> ProtocolAdapterSelection { get; set; } = new List<InventoryReportProtocolAdapterConfig>();
        public virtual ICollection<InventoryReportWarning> Warnings { get; set; } = new List<InventoryReportWarning>();
    }
}
