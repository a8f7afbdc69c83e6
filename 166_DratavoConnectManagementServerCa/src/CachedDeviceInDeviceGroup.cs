/*
 * Keeps a two-way index between devices and groups: a map from each device to its groups, and a
 * map from each group to its devices. Every public method takes one ReaderWriterLockSlim, for
 * writing when it changes data and for reading when it queries, so both maps change together and
 * readers never see only one side updated. Each IdSet also locks its own HashSet. Queries return
 * fresh copies, so callers cannot alter the stored sets.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Cache;

public class CachedDeviceInDeviceGroup
{
    /// <summary>
    /// Device id to the set of groups that device belongs to; this must mirror GroupToDevices.
    /// </summary>
    private ConcurrentDictionary<int, IdSet> DeviceToGroups { get; } = new();

    private ConcurrentDictionary<int, IdSet> GroupToDevices { get; } = new();

    private readonly ReaderWriterLockSlim locker = new();

    public void AddDeviceToGroup(int device, int group)
    {
        locker.EnterWriteLock();
        try
        {
            // The update delegates return the same IdSet they changed, so AddOrUpdate stores back
            // the existing instance.
            DeviceToGroups.AddOrUpdate(device, _ => new IdSet(group), (_, set) => set.Add(group));
            GroupToDevices.AddOrUpdate(group, _ => new IdSet(device), (_, set) => set.Add(device));
        }
        finally
        {
            locker.ExitWriteLock();
        }
    }

    public void AddDevicesToGroup(IList<int> devices, int group)
    {
        locker.EnterWriteLock();
        try
        {
            // The group's set is filled in one union, then each device gains the group on its own
            // side.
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
            // An unknown group or device gets an empty entry instead of being skipped.
            GroupToDevices.AddOrUpdate(group, _ => new IdSet(), (_, set) => set.ExceptWith(devices));
            foreach (var device in devices)
            {
                DeviceToGroups.AddOrUpdate(device, _ => new IdSet(), (_, set) => set.Remove(group));
            }
        }
        finally
        {
            locker.ExitWriteLock();
        }
    }

    /// <summary>
    /// Devices keep an empty entry in DeviceToGroups, and every group's set has all the listed
    /// devices subtracted.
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

            foreach (var id in GroupToDevices.Values)
            {
                id.ExceptWith(devices);
            }
        }
        finally
        {
            locker.ExitWriteLock();
        }
    }

    /// <summary>
    /// Returns false with an empty immutable set when the group is unknown. Otherwise
    /// affectedDevices is a copy of the deleted group's members. With an inheritor, those devices
    /// join that group and swap the old id for the new one. For example, a device in groups {2, 4}
    /// ends in {4, 9} when group 2 is deleted and group 9 inherits its devices.
    /// </summary>
    public bool TryDeleteGroup(int groupToDelete, int? groupToInheritDevice, out ISet<int> affectedDevices)
    {
        locker.EnterWriteLock();
        try
        {
            if (!GroupToDevices.TryRemove(groupToDelete, out var deleteGroup))
            {
                affectedDevices = ImmutableHashSet<int>.Empty;
                return false;
            }

            var devices = deleteGroup.ToSet();
            affectedDevices = devices;

            if (groupToInheritDevice is { } groupToInheritDeviceId)
            {
                GroupToDevices.AddOrUpdate(groupToInheritDeviceId, _ => new IdSet(devices), (_, set) => set.UnionWith(devices));

                foreach (var id in devices)
                {
                    DeviceToGroups.AddOrUpdate(id, _ => new IdSet(groupToInheritDeviceId), 
                        (_, set) => set.Replace(groupToDelete, groupToInheritDeviceId));
                }
            }
            else
            {
                // Without an inheritor, the devices simply lose the deleted group.
                foreach (var id in devices)
                {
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

    /// <summary>
    /// Each device entry is removed entirely. Every group the device was in then has the whole
    /// array subtracted, so all listed devices leave it in one step. Devices with no entry in
    /// DeviceToGroups are skipped, and groups are reached only through that entry.
    /// </summary>
    public void DeleteDevices(int[] devices)
    {
        locker.EnterWriteLock();
        try
        {
            foreach (var device in devices)
            {
                if (DeviceToGroups.TryRemove(device, out var groups))
                {
                    foreach (var evGroup in groups.ToSet())
                    {
                        GroupToDevices.AddOrUpdate(evGroup, _ => new IdSet(), (_, set) => set.ExceptWith(devices));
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
            // An unknown device yields a new empty set, not null.
            return DeviceToGroups.TryGetValue(device, out var groups) ? groups.ToSet() : [];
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
            return GroupToDevices.TryGetValue(group, out var devices) ? devices.ToList() : [];
        }
        finally
        {
            locker.ExitReadLock();
        }
    }

    /// <summary>
    /// Wraps a HashSet&lt;int&gt; behind its own read/write lock. Each mutator returns the same
    /// instance so that it can serve as an AddOrUpdate update delegate.
    /// </summary>
    public class IdSet
    {
        private HashSet<int> Ids { get; }

        private ReaderWriterLockSlim IdsLocker { get; } = new();

        public IdSet()
        {
            Ids = [];
        }

        public IdSet(int obj)
        {
            Ids = [];
            Ids.Add(obj);
        }

        public IdSet(IEnumerable<int> ids)
        {
            Ids = new HashSet<int>(ids);
        }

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
        /// Returns a copy taken under the read lock, so later changes to the set do not affect the
        /// caller's result.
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

        public List<int> ToList()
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
    }
}
