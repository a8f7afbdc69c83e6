/*
 * Holds one device's cached details behind thread-safe property accessors and turns selected
 * details into strings on request. Strings, plain ints and flags go through InterlockedHelper, and
 * each flag is kept as an int. Nullable ids, timestamps and status enums go through one
 * reader-writer lock shared by the whole object. Each accessor guards only its own field, so
 * reading several properties in a row can mix values written at different times by other threads.
 * TryGetSynthetic works on any IDevice, not only this class, and maps a fixed set of names to
 * formatted property values.
 */
using System.Diagnostics.CodeAnalysis;
using Dratavo.IoT.Common;
using Dratavo.IoT.ManagementServer.Cache;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using IDevice = Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities.IDevice;

namespace Dratavo.IoT.ManagementServer.Cache
{
    /// <summary>
    /// CachedDevice class represents a data structure for device detail stored in the cache.
    /// </summary>
    public class CachedDevice : IDevice
    {
        // Locker is private object and will not be exposed out of this class.
        private readonly ReaderWriterLockSlim locker = new ();
        #region IDevice
        /// <summary>
        /// Backing field for Id. It is read and written only through InterlockedHelper, never under
        /// locker.
        /// </summary>
        private int id;
        /// <summary>
        /// The device unique identifier number
        /// </summary>
        public int Id
        {
            get => InterlockedHelper.GetValue(ref id);
            set => InterlockedHelper.SetValue(ref id, value);
        }

        private string name;
        /// <summary>
        /// Device name
        /// </summary>
        public string Name
        {
            get => InterlockedHelper.GetValue(ref name);
            set => InterlockedHelper.SetValue(ref name, value);
        }

        private string description;
        /// <summary>
        /// The text that describes the device.
        /// </summary>
        public string Description {
            get =>  InterlockedHelper.GetValue(ref description);
            set => InterlockedHelper.SetValue(ref description, value);
        }

        /// <summary>
        /// Nullable value fields like this one are guarded by locker instead of InterlockedHelper.
        /// A reader takes the shared lock and a writer the exclusive one, so a read never overlaps
        /// a write of the same object.
        /// </summary>
        private int? deviceTypeId;
        /// <summary>
        /// The device type unique identifier number
        /// </summary>
        public int? DeviceTypeId
        {
            // The return sits inside try so that finally releases the read lock even though the
            // getter exits from within it.
            get
            {
                locker.EnterReadLock();
                try
                {
                    return deviceTypeId;
                }
                finally
                {
                    locker.ExitReadLock();
                }
            }
            // The write lock waits until no reader or writer holds locker. Every locked property
            // shares that lock, so while this field is being set, reads of all the other locked
            // properties on this device wait too.
            set
            {
                locker.EnterWriteLock();
                try
                {
                    deviceTypeId = value;
                }
                finally
                {
                    locker.ExitWriteLock();
                }
            }
        }
        private int? protocolAdapterId;
        /// <summary>
        /// The protocol adapter unique identifier number
        /// </summary>
        public int? ProtocolAdapterId
        {
            get
            {
                locker.EnterReadLock();
                try
                {
                    return protocolAdapterId;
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
                    protocolAdapterId = value;
                }
                finally
                {
                    locker.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Unlike the nullable ids, ProtocolId is a plain int and goes through InterlockedHelper
        /// rather than locker.
        /// </summary>
        private int protocolId;
        /// <summary>
        /// The protocol unique identifier number.
        /// </summary>
        public int ProtocolId
        {
            get => InterlockedHelper.GetValue(ref protocolId);
            set => InterlockedHelper.SetValue(ref protocolId, value);
        }
        private int? protocolInstanceId;
        /// <summary>
        /// The protocol instance unique identifier number
        /// </summary>
        public int? ProtocolInstanceId
        {
            get
            {
                locker.EnterReadLock();
                try
                {
                    return protocolInstanceId;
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
                    protocolInstanceId = value;
                }
                finally
                {
                    locker.ExitWriteLock();
                }
            }
        }
        private string internalId;
        /// <summary>
        /// The device's internal id
        /// </summary>
        public string InternalId
        {
            get => InterlockedHelper.GetValue(ref internalId);
            set => InterlockedHelper.SetValue(ref internalId, value);
        }

        /// <summary>
        /// Approved is kept in an int field, with 1 for true and 0 for false.
        /// </summary>
        private int approved;
        /// <summary>
        /// Whether the device is approved.
        /// </summary>
        public bool Approved
        {
            // Any nonzero stored value reads back as true, so only an exact 0 means not approved.
            get => InterlockedHelper.GetValue(ref approved) != 0;
            // This setter writes only 1 or 0.
            set => InterlockedHelper.SetValue(ref approved, value ? 1 : 0);
        }

        private int deleted;
        /// <summary>
        /// Whether the device is deleted.
        /// </summary>
        public bool Deleted
        {
            get => InterlockedHelper.GetValue(ref deleted) != 0;
            set => InterlockedHelper.SetValue(ref deleted, value ? 1 : 0);
        }

        /// <summary>
        /// Timestamps are DateTimeOffset values that carry both a date-time and an offset. They are
        /// read and written under locker as one unit.
        /// </summary>
        private DateTimeOffset? approvalDate;
        /// <summary>
        /// The date the device approved
        /// </summary>
        public DateTimeOffset? ApprovalDate
        {
            get
            {
                locker.EnterReadLock();
                try
                {
                    return approvalDate;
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
                    approvalDate = value;
                }
                finally
                {
                    locker.ExitWriteLock();
                }
            }
        }
        private DateTimeOffset? lastUpdate;
        /// <summary>
        /// The date the device last updated
        /// </summary>
        public DateTimeOffset? LastUpdate
        {
            get
            {
                locker.EnterReadLock();
                try
                {
                    return lastUpdate;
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
                    lastUpdate = value;
                }
                finally
                {
                    locker.ExitWriteLock();
                }
            }
        }
        /// <summary>
        /// DiscoverDate is the only non-nullable timestamp, so until it is set it holds
        /// default(DateTimeOffset) rather than null.
        /// </summary>
        private DateTimeOffset discoverDate;
        /// <summary>
        ///  The date the device discover
        /// </summary>
        public DateTimeOffset DiscoverDate
        {
            get
            {
                locker.EnterReadLock();
                try
                {
                    return discoverDate;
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
                    discoverDate = value;
                }
                finally
                {
                    locker.ExitWriteLock();
                }
            }
        }
        /// <summary>
        /// A new CachedDevice starts as Pending. The other enum fields, connectionStatus and
        /// complianceStatus, start at their enum's default value.
        /// </summary>
        private DeviceStatus status = DeviceStatus.Pending;
        /// <summary>
        /// Status of the device
        /// </summary>
        public DeviceStatus Status 
        {
            get
            {
                locker.EnterReadLock();
                try
                {
                    return status;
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
                    status = value;
                }
                finally
                {
                    locker.ExitWriteLock();
                }
            }
        }
        /// <summary>
        /// Like Name and Description, this string field goes through InterlockedHelper and may be
        /// null until set.
        /// </summary>
        private string fingerprint;
        /// <summary>
        /// The fingerprint of the device.
        /// </summary>
        public string Fingerprint
        {
            get => InterlockedHelper.GetValue(ref fingerprint);
            set => InterlockedHelper.SetValue(ref fingerprint, value);
        }
        private string activeIpAddress;
        /// <summary>
        /// Device Ip
        /// </summary>
        public string ActiveIpAddress
        {
            get => InterlockedHelper.GetValue(ref activeIpAddress);
            set => InterlockedHelper.SetValue(ref activeIpAddress, value);
        }
        private DateTimeOffset? lastSeenTime;
        /// <summary>
        /// The date when the device last seen.
        /// </summary>
        public DateTimeOffset? LastSeenTime
        {
            get
            {
                locker.EnterReadLock();
                try
                {
                    return lastSeenTime;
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
                    lastSeenTime = value;
                }
                finally
                {
                    locker.ExitWriteLock();
                }
            }
        }

        private ConnectionStatus connectionStatus;
        /// <summary>
        /// The connectivity status of the device.
        /// </summary> 
        public ConnectionStatus ConnectionStatus
        {
            get
            {
                locker.EnterReadLock();
                try
                {
                    return connectionStatus;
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
                    connectionStatus = value;
                }
                finally
                {
                    locker.ExitWriteLock();
                }
            }
        }

        private DateTimeOffset? lastConnectionCheckTime;
        /// <summary>
        /// The date when the device's connection status last ran.
        /// </summary>
        public DateTimeOffset? LastConnectionCheckTime
        {
            get
            {
                locker.EnterReadLock();
                try
                {
                    return lastConnectionCheckTime;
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
                    lastConnectionCheckTime = value;
                }
                finally
                {
                    locker.ExitWriteLock();
                }
            }
        }

        private DateTimeOffset? lastConnectionUpdateTime;
        /// <summary>
        /// The date when the connection status last changed.        /// </summary>
        public DateTimeOffset? LastConnectionUpdateTime
        {
            get
            {
                locker.EnterReadLock();
                try
                {
                    return lastConnectionUpdateTime;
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
                    lastConnectionUpdateTime = value;
                }
                finally
                {
                    locker.ExitWriteLock();
                }
            }
        }

        private int? remoteControlPaId;
        /// <summary>
        /// Remote control protocol adapter Id
        /// </summary>
        public int? RemoteControlPaId
        {
            get
            {
                locker.EnterReadLock();
                try
                {
                    return remoteControlPaId;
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
                    remoteControlPaId = value;
                }
                finally
                {
                    locker.ExitWriteLock();
                }
            }
        }

        private ComplianceStatus complianceStatus;
        /// <summary>
        /// Read and written under locker like the other enum properties. TryGetSynthetic formats it
        /// with ToString.
        /// </summary>
        public ComplianceStatus ComplianceStatus
        {
            get
            {
                locker.EnterReadLock();
                try
                {
                    return complianceStatus;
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
                    complianceStatus = value;
                }
                finally
                {
                    locker.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Stored as 1 or 0 like Approved and Deleted, and read as true for any nonzero value.
        /// </summary>
        private int newFirmwareAvailable;
        /// <summary>
        /// Flag to indicate if there is new firmware available for the device.
        /// </summary>
        public bool NewFirmwareAvailable
        {
            get => InterlockedHelper.GetValue(ref newFirmwareAvailable) != 0;
            set => InterlockedHelper.SetValue(ref newFirmwareAvailable, value ? 1 : 0);
        }

        /// <summary>
        /// Works on any IDevice and reads each needed property once through its own accessor.
        /// NotNullWhen(true) tells the nullable analysis to treat retValue as non-null after a true
        /// result.
        /// </summary>
        internal static bool TryGetSynthetic(IDevice device, string synthPropName, [NotNullWhen(true)] out string? retValue)
        {
            // Names are matched exactly by the switch, so both the case and the synthetic# prefix
            // must agree. Any other name falls through to default.
            switch (synthPropName)
            {
                case "synthetic#device_name":
                    retValue = device.Name;
                    // A device whose Name is null gives false, and retValue is null.
                    return retValue != null;
                case "synthetic#device_status":
                    // Enum ToString gives the member name, or the number if the value matches no
                    // member, so this case returns true.
                    var statusStr = device.Status;
                    retValue = statusStr.ToString();
                    return true;
                case "synthetic#active_ip_address":
                    retValue = device.ActiveIpAddress;
                    return retValue != null;
                // Returns false with a null value when the time is not set.
                case "synthetic#last_seen_time":
                    // Example: a LastSeenTime of 14:30:05.25 at offset +02:00 becomes UtcDateTime
                    // 12:30:05.250. It is formatted as the date part, a literal T, the time with
                    // three fractional digits and a trailing Z.
                    var seenStr = device.LastSeenTime;
                    // The "Z" is a literal letter, so the value is converted to UTC before
                    // formatting.
                    retValue = seenStr?.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
                    return retValue != null;
                // ConnectionStatus is a non-nullable enum, so this case yields a string and
                // returns true.
                case "synthetic#connection_status":
                    retValue = device.ConnectionStatus.ToString();
                    return true;
                // Uses the same UTC pattern as last_seen_time. An unset time leaves retValue null.
                case "synthetic#last_connection_check_time":
                    var lastCheckStr = device.LastConnectionCheckTime;
                    retValue = lastCheckStr?.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
                    return true;
                case "synthetic#last_connection_update_time":
                    var lastUpdateStr = device.LastConnectionUpdateTime;
                    retValue = lastUpdateStr?.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
                    return true;
                // Formatted through enum ToString like the status cases.
                case "synthetic#compliance_status":
                    retValue = device.ComplianceStatus.ToString();
                    return true;
                // bool.ToString yields "True" or "False", capitalized.
                case "synthetic#new_firmware_available":
                    retValue = device.NewFirmwareAvailable.ToString();
                    return true;
                default:
                    // An unrecognized name returns false, and retValue holds a message instead of
                    // null. For example, "synthetic#foo" gives "unknown property synthetic#foo".
                    retValue = "unknown property " + synthPropName;
                    return false;
            }
        }
        #endregion
    }
}
