/*
 * Double-buffered cache backed by a List, which keeps duplicates and insertion order.
 */
using System.Collections.Generic;
using Dratavo.IoT.Common.ResourceManagement;
using Dratavo.IoT.Telemetry;

namespace Dratavo.IoT.ManagementServer.Cache
{
    internal class DoubleBufferedCacheList<T> : DoubleBufferedCacheCollection<List<T>, T>
    {
        private string name;
        protected override string Name { get { return name; } }

        public DoubleBufferedCacheList(string name, ITelemetryService telemetryService, IResourceTracker resourceTracker, int batchSize = 1000)
            : base(telemetryService, resourceTracker, batchSize) 
        {
            this.name = name;
        }

        protected override bool AddItemInternalHandler(T newItem)
        {
            MainBuffer.Add(newItem);

            // A list accepts every item, duplicates included, so an add never reports failure.
            return true;
        }

        protected override bool RemoveItemInternalHandler(T delItem)
        {
            // Removes only the first matching occurrence and returns false when the item is
            // absent.
            return MainBuffer.Remove(delItem);
        }
    }
}
