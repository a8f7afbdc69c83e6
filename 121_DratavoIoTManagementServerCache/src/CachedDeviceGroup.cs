using Dratavo.IoT.Common;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.IoT.ManagementServer.Cache
{
    /// <summary>
    /// Cached device group, guarded like CachedDevice: reference fields go through
    /// InterlockedHelper and the nullable parent id through the lock.
    /// </summary>
    public class CachedDeviceGroup : IDeviceGroup
    {
        // Locker is private object and will not be exposed out of this class.
        private readonly ReaderWriterLockSlim locker = new();
        /// <summary>
        /// Parameterless constructor for Moq
        /// </summary>
        public CachedDeviceGroup()
        {

        }

        /// <summary>
        /// Sets the backing fields directly, since nothing else can see the object while the
        /// constructor runs.
        /// </summary>
        public CachedDeviceGroup(int id, string groupName, int? parentId = null)
        {
            Id = id;
            this.groupName = groupName;
            this.parentId = parentId;
        }
        /// <summary>
        /// An auto-property with no lock or helper, unlike the other members.
        /// </summary>
        public int Id { get; set; }

        private string? groupName;
        /// <summary>
        ///The group name. 
        /// </summary>
        public string? GroupName
        {
            get => InterlockedHelper.GetValue(ref groupName);
            set => InterlockedHelper.SetValue(ref groupName, value);
        }

        /// <summary>
        /// Null marks a group with no parent.
        /// </summary>
        private int? parentId;
        /// <summary>
        /// The parent group unique identifier number 
        /// </summary>
        public int? ParentId
        {
            get
            {
                locker.EnterReadLock();
                try
                {
                    return parentId;
                }
                finally
                {
                    locker.ExitReadLock();
                }
            }
            set
            {
                locker.EnterWriteLock();
                try
                {
                    parentId = value;
                }
                finally
                {
                    locker.ExitWriteLock();
                }
            }
        }
        private string? fullGroupPath;
        /// <summary>
        /// The full path name of the group including parent groups' names.
        /// </summary>
        public string? FullGroupPath
        {
            get => InterlockedHelper.GetValue(ref fullGroupPath);
            set => InterlockedHelper.SetValue(ref fullGroupPath, value);
        }
    }
}
