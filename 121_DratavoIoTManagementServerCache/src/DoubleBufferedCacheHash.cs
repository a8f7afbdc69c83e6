/*
 * Double-buffered cache backed by a HashSet, so adding an item that is already present changes
 * nothing, and the add handler's result reports whether the set grew. UnionWith merges a batch
 * under the shared lock and reports only the net growth to telemetry and the resource tracker.
 */
using System.Collections.Generic;
using Dratavo.IoT.Common.ResourceManagement;
using Dratavo.IoT.Telemetry;

namespace Dratavo.IoT.ManagementServer.Cache
{
    internal class DoubleBufferedCacheHash<T> : DoubleBufferedCacheCollection<HashSet<T>, T>
    {
        private string name;
        protected override string Name {  get { return name; } }

        public DoubleBufferedCacheHash(string name, ITelemetryService telemetryService, IResourceTracker resourceTracker, int batchSize = 1000)
            : base(telemetryService, resourceTracker, batchSize)
        {
            this.name = name;
        }

        protected override bool AddItemInternalHandler(T newItem)
        {
            return MainBuffer.Add(newItem);
        }

        protected override bool RemoveItemInternalHandler(T delItem)
        {
            return MainBuffer.Remove(delItem);
        }

        public void UnionWith(IEnumerable<T> items)
        {
            lock(Locker) 
            {
                // Capture the count before the union operation
                int initialCount = MainBuffer.Count;

                // Perform the union operation
                MainBuffer.UnionWith(items);

                // Calculate the number of items added
                int itemsAdded = MainBuffer.Count - initialCount;
                
                TeleHub?.ChangeItemsCount(itemsAdded);
                ResourceTracker.ChangeResource(ResourceTypeIds.DeviceActivityChannel, itemsAdded);
            }
        }
    }
}
