using System;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities
{
    /// <summary>
    /// Stores the devices found in 1 scan for a report with id InventoryReportId.
    /// 
    /// One report can be scanned multiple times, so there can be multiple rows in this table for the same inventory report.
    /// </summary>
    public class InventoryReportDevice : IDatabaseEntity
    {
        public int             Id                    { get; set; }
        public int             InventoryReportId     { get; set; }
        public int             InventoryDeviceId     { get; set; }

        public DateTimeOffset? LastTimeAtThisReport  { get; set; } // last seen time for this report/scan
        public DateTimeOffset? FirstTimeAtThisIP     { get; set; } // first IP for this report/scan
        /// <summary>
        /// Tells whether the device turned up in this report's scan.
        /// </summary>
        public bool            Seen                  { get; set; }

        [JsonIgnore]
        public virtual InventoryDevice InventoryDevice { get; set; }
        [JsonIgnore]
        public virtual InventoryReport InventoryReport { get; set; }
    }
}
