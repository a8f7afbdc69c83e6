/*
 * Keeps a two-way index between devices and device groups. One map goes from each device id to the
 * set of group ids it belongs to, and the reverse map goes from each group id to its device ids.
 * Every public method takes the class-wide reader-writer lock, writers exclusively and readers
 * shared, so both maps change together and a reader never sees one updated without the other. Each
 * set is an IdSet with its own lock, and AddOrUpdate's update delegates mutate the stored IdSet in
 * place and return it. Readers always get copied collections.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using Dratavo.IoT.ManagementServer.Cache;

namespace Dratavo.IoT.ManagementServer.Cache
{
    /// <summary>
    /// Several removal paths store an empty IdSet under a key that was absent, or leave a key with
    /// an emptied set. Callers should therefore treat an empty set the same as a missing key.
    /// </summary>
    public class CachedDeviceInDeviceGroup
    {
        // Locker is private object and will not be exposed out of this class.
        private readonly ReaderWriterLockSlim locker = new();
        /// <summary>
        /// Thread safe implementation of HashSet<T> 
        /// </summary>
        public class IdSet
        {
            /// <summary>
            /// The constructors fill Ids without taking IdsLocker, since the instance is not yet
            /// reachable from other threads.
            /// </summary>
            public IdSet()
            {
                Ids = new HashSet<int>();
            }

            public IdSet(int obj)
            {
                Ids = new HashSet<int>();
                Ids.Add(obj);
            }

            /// <summary>
            /// Duplicates in ids collapse into one entry, so [4, 4, 9] gives {4, 9}.
            /// </summary>
            public IdSet(IEnumerable<int> ids)
            {
                Ids = new HashSet<int>(ids);
            }

            /// <summary>
            /// Each mutator returns this, which lets it serve as the update delegate of
            /// ConcurrentDictionary.AddOrUpdate, which stores whatever the delegate returns.
            /// </summary>
            public IdSet Add(int id)
            {
                IdsLocker.EnterWriteLock();
                try
                {
                    Ids.Add(id);
                    return this;
                }
                finally
                {
                    IdsLocker.ExitWriteLock();
                }
            }

            public IdSet UnionWith(IEnumerable<int> id)
            {
                IdsLocker.EnterWriteLock();
                try
                {
                    Ids.UnionWith(id);
                    return this;
                }
                finally
                {
                    IdsLocker.ExitWriteLock();
                }
            }

            public IdSet ExceptWith(IEnumerable<int> id)
            {
                IdsLocker.EnterWriteLock();
                try
                {
                    Ids.ExceptWith(id);
                    return this;
                }
                finally
                {
                    IdsLocker.ExitWriteLock();
                }
            }

            /// <summary>
            /// Removal and addition happen under one write lock, so no reader sees the set between
            /// them. If toRemove is absent, only toAdd is added, and if toRemove equals toAdd the
            /// id stays in the set.
            /// </summary>
            public IdSet Replace(int toRemove, int toAdd)
            {
                IdsLocker.EnterWriteLock();
                try
                {
                    Ids.Remove(toRemove);
                    Ids.Add(toAdd);
                    return this;
                }
                finally
                {
                    IdsLocker.ExitWriteLock();
                }
            }

            public IdSet Remove(int toRemove)
            {
                IdsLocker.EnterWriteLock();
                try
                {
                    Ids.Remove(toRemove);
                    return this;
                }
                finally
                {
                    IdsLocker.ExitWriteLock();
                }
            }

            public IdSet Clear()
            {
                IdsLocker.EnterWriteLock();
                try
                {
                    Ids.Clear();
                    return this;
                }
                finally
                {
                    IdsLocker.ExitWriteLock();
                }
            }

            /// <summary>
            /// Returns a new HashSet copied under the read lock, so the caller can iterate or
            /// change it without touching Ids.
            /// </summary>
            public HashSet<int> ToSet()
            {
                IdsLocker.EnterReadLock();
                try
                {
                    return Ids.ToHashSet();
                }
                finally
                {
                    IdsLocker.ExitReadLock();
                }
            }

            public  List<int> ToList()
            {
                IdsLocker.EnterReadLock();
                try
                {
                    return Ids.ToList();
                }
                finally
                {
                    IdsLocker.ExitReadLock();
                }
            }

            // using HashSet for operations
            // bool HashSet.Remove returns the existence of the key at the time of deletion, which is very handy
            // and it is not available otherwise
            // the current ConcurrentHashSet implementation seemed simple and in place with binary clock
            // rather than implementing yet another concurrent collections and tests, this approach seems simpler ATM
            private HashSet<int> Ids { get; }
            /// <summary>
            /// Guards Ids for every mutator and both copy methods. It is separate from the outer
            /// locker.
            /// </summary>
            private ReaderWriterLockSlim IdsLocker { get; } = new ReaderWriterLockSlim();
        }

        /// <summary>
        /// A dictionary of device Id to set of device group Ids the device of that Id belongs to
        /// </summary>
        private ConcurrentDictionary<int, IdSet> DeviceToGroups { get; } = new();

        /// <summary>
        /// A dictionary of group Id to set of device Ids the device group of that Id contains 
        /// </summary>
        private ConcurrentDictionary<int, IdSet> GroupToDevices { get; } = new();

        /// <summary>
        /// Updates both maps in one write-locked step. Adding a pair that is already present leaves
        /// both sets unchanged.
        /// </summary>
        public void AddDeviceToGroup(int device, int group)
        {
            locker.EnterWriteLock();
            try
            {
                DeviceToGroups.AddOrUpdate(device, _ => new IdSet(group), (_, set) => set.Add(group));
                GroupToDevices.AddOrUpdate(group, _ => new IdSet(device), (_, set) => set.Add(device));
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }

        /// <summary>
        /// Example: devices [1, 2] and group 5 merge {1, 2} into GroupToDevices[5], then add 5 to
        /// DeviceToGroups[1] and [2]. An empty list still creates an empty set for group 5 if none
        /// existed.
        /// </summary>
        public void AddDevicesToGroup(IList<int> devices, int group)
        {
            locker.EnterWriteLock();
            try
            {
                GroupToDevices.AddOrUpdate(group, _ => new IdSet(devices), (_, set) => set.UnionWith(devices));
                foreach (var device in devices)
                {
                    DeviceToGroups.AddOrUpdate(device, _ => new IdSet(group), (_, set) => set.Add(group));
                }
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }

        public void RemoveDevicesFromGroup(IList<int> devices, int group)
        {
            locker.EnterWriteLock();
            try
            {
                // If the group has no entry yet, an empty set is stored for it rather than
                // skipped.
                GroupToDevices.AddOrUpdate(group, _ => new IdSet(), (_, set) => set.ExceptWith(devices));
                foreach (var device in devices)
                {
                    // Likewise, a listed device with no entry gets an empty set.
                    DeviceToGroups.AddOrUpdate(device, _ => new IdSet(), (_, set) => set.Remove(group));
                }
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }

        /// <summary>
        /// Clears each listed device's groups but keeps its key, then scans every group's set, so
        /// the cost grows with the total number of groups.
        /// </summary>
        public void RemoveDevicesFromEveryGroup(IList<int> devices)
        {
            locker.EnterWriteLock();
            try
            {
                foreach (var device in devices)
                {
                    DeviceToGroups.AddOrUpdate(device, _ => new IdSet(), (_, set) => set.Clear());
                }

                foreach (var idSet in GroupToDevices.Values)
                {
                    idSet.ExceptWith(devices);
                }
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }

        /// <summary>
        /// Returns false and an empty set when groupToDelete is unknown. Otherwise it returns true
        /// along with the devices that were in that group.
        /// </summary>
        public bool TryDeleteGroup(int groupToDelete, int? groupToInheritDevice, out ISet<int> affectedDevices)
        {
            locker.EnterWriteLock();
            try
            {
                // deleted from group-to-device map, and get the devices orphaned
                if (!GroupToDevices.TryRemove(groupToDelete, out var forDelete))
                {
                    affectedDevices = ImmutableHashSet<int>.Empty;
                    return false;
                }

                // This copy is taken before the maps change. It is both the returned
                // affectedDevices and the set merged into the inheriting group.
                var devices = forDelete.ToSet();
                // switch to group-inheritance
                affectedDevices = devices;
                if (groupToInheritDevice.HasValue)
                {
                    // added to group-to-device map
                    GroupToDevices.AddOrUpdate(groupToInheritDevice.Value, _ => new IdSet(devices),
                        (_, set) => set.UnionWith(devices));
                    // updated to device-to-groups map
                    foreach (var id in devices)
                    {
                        // Example: deleting group 3 with inheritance to 7 for devices {1, 2}
                        // removes 3 and adds 7 in each device's set. A device with no entry gets a
                        // new set holding only 7.
                        DeviceToGroups.AddOrUpdate(id, _ => new IdSet(groupToInheritDevice.Value),
                            (_, set) => set.Replace(groupToDelete, groupToInheritDevice.Value));
                    }
                }
                else
                {
                    // remove deleted group from the devices'
                    foreach (var id in devices)
                    {
                        // Without an inheriting group, the devices simply lose groupToDelete and
                        // may be left with empty sets.
                        DeviceToGroups.AddOrUpdate(id, _ => new IdSet(), (_, set) => set.Remove(groupToDelete));
                    }
                }

                return true;
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }

        public void DeleteDevices(int[] devices)
        {
            locker.EnterWriteLock();
            try
            {
                foreach (var device in devices)
                {
                    if (DeviceToGroups.TryRemove(device, out var removedGroups))
                    {
                        // ToSet copies the removed device's groups before they are iterated.
                        foreach (var group in removedGroups.ToSet())
                        {
                            // Each group the device belonged to loses every id in devices, not
                            // just this one. For example, deleting [1, 2] when 1 was in group 5
                            // removes both 1 and 2 from group 5's set.
                            GroupToDevices.AddOrUpdate(group, _ => new IdSet(), (_, set) => set.ExceptWith(devices));
                        }
                    }
                }
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }

        public HashSet<int> GetGroupsByDevice(int device)
        {
            locker.EnterReadLock();
            try
            {
                // An unknown device yields a fresh empty set that is not stored in the map.
                return DeviceToGroups.TryGetValue(device, out var set) ? set.ToSet() : new HashSet<int>();
            }
            finally
            {
                locker.ExitReadLock();
            }
        }
        public List<int> GetDevicesByGroup(int group)
        {
            locker.EnterReadLock();
            try
            {
                // The list order follows HashSet enumeration and is not sorted. An unknown group
                // yields a new empty list.
                return GroupToDevices.TryGetValue(group, out var set) ? set.ToList() : new List<int>();
            }
            finally
            {
                locker.ExitReadLock();
            }
        }
    }
}
