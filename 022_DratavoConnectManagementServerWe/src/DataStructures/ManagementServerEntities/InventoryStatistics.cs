/*
 * Inventory counts for total, found and new devices and for models and manufacturers, plus the
 * previous search date if there is one.
 */
using System;

namespace Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities
{
    public class InventoryStatistics
    {
        public int TotalDevicesCount { get; set; }

        public int FoundDevicesCount { get; set; }

        public int NewDevicesCount { get; set; }

        public DateTimeOffset? PreviouseSearchDate { get; set; }

        public int ModelsCount { get; set; }

        public int ManufacturersCount { get; set; }
    }
}
