using System;
using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities
{
    /// <summary>
    /// Represents a network scan report
    /// </summary>
    public class InventoryReport : IDatabaseEntity
    {
        /// <summary>
        /// The maximum length can be stored in the database
        /// </summary>
        public const int NameMaxLength = 250;

        /// <summary>
        /// The Unique identifier of the Network Inventory Report
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The name of the Network Inventory Report
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The datetime the network scan ran previously
        /// </summary>
        public DateTimeOffset? PreviousSearchStartedAt { get; set; }

        /// <summary>
        /// The datetime the network scan finished previously
        /// </summary>
        public DateTimeOffset? PreviousSearchFinishedAt { get; set; }

        /// <summary>
        /// The datetime the network scan last started
        /// </summary>
        public DateTimeOffset? LastSearchStartedAt { get; set; }

        /// <summary>
        /// The datetime the network scan last finished
        /// </summary>
        public DateTimeOffset? LastSearchFinishedAt { get; set; }
        
        /// <summary>
        /// The datetime the network scan last updated
        /// </summary>
        public DateTimeOffset? LastUpdatedTime { get; set; }

        /// <summary>
        /// The list of protocol adapters that will be used to execute a scan task
        /// </summary>
        public virtual ICollection<InventoryReportProtocolAdapterConfig> ProtocolAdapterSelection { get; set; } = new List<InventoryReportProtocolAdapterConfig>();

        /// <summary>
        /// The list of warnings found during the network scan
        /// </summary>
        public virtual ICollection<InventoryReportWarning> Warnings { get; set; } = new List<InventoryReportWarning>();
    }
}
