using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using System.Threading;

namespace Dratavo.Connect.ManagementServer.Cache;

/// <summary>
/// Represents a device group with its basic properties including group name, parent ID, and full path.
/// </summary>
public class CachedDeviceGroup : IDeviceGroup
{
    /// <summary>
    /// GroupName and FullGroupPath go through InterlockedHelper, while the nullable ParentId uses
    /// the lock because an int? read is not atomic.
    /// </summary>
    private string? groupName;
    private int? parentId;
    private string? fullGroupPath;
    private readonly ReaderWriterLockSlim locker = new();

    public CachedDeviceGroup()
    {
    }

    /// <summary>
    /// The constructor writes to the fields directly because no other thread can see the object
    /// yet. FullGroupPath stays null until it is set.
    /// </summary>
    public CachedDeviceGroup(int id, string groupName, int? parentId = null)
    {
        Id = id;
        this.groupName = groupName;
        this.parentId = parentId;
    }

    /// <summary>
    /// Gets or sets the unique identifier for the device group.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Gets or sets the group name associated with this instance.
    /// </summary>
    public string? GroupName
    {
        get => InterlockedHelper.GetValue(ref groupName!);
        set => InterlockedHelper.SetValue(ref groupName, value);
    }

    /// <summary>
    /// Gets or sets the parent identifier for the device group, indicating the direct parent group if it exists.
    /// </summary>
    public int? ParentId
    {
        get
        {
            locker.EnterReadLock();
            try { return parentId; }
            finally { locker.ExitReadLock(); }
        }
        set
        {
            locker.EnterWriteLock();
            try { parentId = value; }
            finally { locker.ExitWriteLock(); }
        }
    }

    /// <summary>
    /// Gets or sets the full path to the group.
    /// </summary>
    public string? FullGroupPath
    {
        get => InterlockedHelper.GetValue(ref fullGroupPath);
        set => InterlockedHelper.SetValue(ref fullGroupPath, value);
    }
}
