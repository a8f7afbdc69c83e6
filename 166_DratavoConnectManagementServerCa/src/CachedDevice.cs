/*
 * Keeps one device's state in memory for concurrent use. Each field is read and written only
 * through its property, either via InterlockedHelper (the int, flag-as-int and string fields) or
 * under the shared ReaderWriterLockSlim (the nullable ints, the DateTimeOffset values and the
 * three status fields). ApplySynthetics takes a SyntheticDTO and copies onto this instance each
 * field the DTO marks as modified and that differs from the stored value. It returns whether
 * anything changed, plus text values for some of the changed fields, keyed by "synthetic#..."
 * names. TryGetSynthetic reads the same kind of key back from any IDevice as text. Each property
 * is guarded on its own, so no lock spans a whole ApplySynthetics call, and a concurrent reader
 * can see some fields already updated and others not.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace Dratavo.Connect.ManagementServer.Cache;

/// <summary>
/// Represents a cached device with its basic properties including
/// identification, naming, protocol information, and status flags.
/// </summary>
public class CachedDevice : IDevice, IComparable<IDevice>
{
    /// <summary>
    /// One lock shared by every property that does not use InterlockedHelper. Many readers may hold
    /// it at once, but any setter takes it exclusively, so a write to one such property briefly
    /// blocks reads of all the others. Every use enters and exits inside try/finally, so an
    /// exception cannot leave it held.
    /// </summary>
    private readonly ReaderWriterLockSlim locker = new();
    private int id;
    private string? name;
    private string? description;
    private int? deviceTypeId;
    private int? protocolAdapterId;
    private int protocolId;
    private int? protocolInstanceId;
    private string? internalId;
    /// <summary>
    /// Flags are stored as int, 0 for false and 1 for true, so the bool properties can pass an int
    /// field to InterlockedHelper. The getters treat any nonzero value as true.
    /// </summary>
    private int approved;
    private int deleted;
    private int unenrolledManually;
    private DateTimeOffset? approvalDate;
    private DateTimeOffset? lastUpdate;
    /// <summary>
    /// Not nullable, unlike the other dates, so it always holds a value: default(DateTimeOffset)
    /// until something sets it.
    /// </summary>
    private DateTimeOffset discoverDate;
    /// <summary>
    /// Explicitly initialised to DeviceStatus.OK, so a new instance reports that status before
    /// anything sets it.
    /// </summary>
    private DeviceStatus status = DeviceStatus.OK;
    private string? fingerprint;
    private string? activeIpAddress;
    private DateTimeOffset? lastSeenTime;
    private ConnectionStatus connectionStatus;
    private DateTimeOffset? lastConnectionCheckTime;
    private DateTimeOffset? lastConnectionUpdateTime;
    private int? remoteControlPaId;
    private ComplianceStatus complianceStatus;
    private int newFirmwareAvailable;

    /// <inheritdoc />
    public int Id
    {
        // Equals, GetHashCode and CompareTo all use Id. Changing Id on an instance already stored
        // in a hashed or sorted collection leaves it filed under its old key.
        get => InterlockedHelper.GetValue(ref id);
        set => InterlockedHelper.SetValue(ref id, value);
    }

    /// <inheritdoc />
    public string? Name
    {
        // The null-forgiving mark only quiets the nullable check on the ref argument. A null name
        // is still stored and returned as null.
        get => InterlockedHelper.GetValue(ref name!);
        set => InterlockedHelper.SetValue(ref name, value);
    }

    /// <inheritdoc />
    public string? Description
    {
        get => InterlockedHelper.GetValue(ref description!);
        set => InterlockedHelper.SetValue(ref description, value);
    }

    /// <inheritdoc />
    public int? DeviceTypeId
    {
        get
        {
            // The value is copied out while the read lock is held, so a setter on another thread
            // cannot be part-way through writing the multi-field struct when it is read.
            locker.EnterReadLock();
            try { return deviceTypeId; }
            finally { locker.ExitReadLock(); }
        }
        set
        {
            // The write lock is exclusive. It waits until every current reader of any
            // locker-guarded property has left, then blocks new readers until the assignment
            // finishes.
            locker.EnterWriteLock();
            try { deviceTypeId = value; }
            finally { locker.ExitWriteLock(); }
        }
    }

    /// <inheritdoc />
    public int? ProtocolAdapterId
    {
        get
        {
            locker.EnterReadLock();
            try { return protocolAdapterId; }
            finally { locker.ExitReadLock(); }
        }
        set
        {
            locker.EnterWriteLock();
            try { protocolAdapterId = value; }
            finally { locker.ExitWriteLock(); }
        }
    }

    /// <inheritdoc />
    public int ProtocolId
    {
        get => InterlockedHelper.GetValue(ref protocolId);
        set => InterlockedHelper.SetValue(ref protocolId, value);
    }

    /// <inheritdoc />
    public int? ProtocolInstanceId
    {
        get
        {
            locker.EnterReadLock();
            try { return protocolInstanceId; }
            finally { locker.ExitReadLock(); }
        }
        set
        {
            locker.EnterWriteLock();
            try { protocolInstanceId = value; }
            finally { locker.ExitWriteLock(); }
        }
    }

    /// <inheritdoc />
    public string? InternalId
    {
        get => InterlockedHelper.GetValue(ref internalId!);
        set => InterlockedHelper.SetValue(ref internalId, value);
    }

    /// <inheritdoc />
    public bool Approved
    {
        // Nonzero reads as true. The setter only ever stores 1 or 0.
        get => InterlockedHelper.GetValue(ref approved) != 0;
        set => InterlockedHelper.SetValue(ref approved, value ? 1 : 0);
    }

    /// <inheritdoc />
    public bool Deleted
    {
        get => InterlockedHelper.GetValue(ref deleted) != 0;
        set => InterlockedHelper.SetValue(ref deleted, value ? 1 : 0);
    }

    /// <inheritdoc />
    public bool UnenrolledManually
    {
        get => InterlockedHelper.GetValue(ref unenrolledManually) != 0;
        set => InterlockedHelper.SetValue(ref unenrolledManually, value ? 1 : 0);
    }

    /// <inheritdoc />
    public DateTimeOffset? ApprovalDate
    {
        get
        {
            locker.EnterReadLock();
            try { return approvalDate; }
            finally { locker.ExitReadLock(); }
        }
        set
        {
            locker.EnterWriteLock();
            try { approvalDate = value; }
            finally { locker.ExitWriteLock(); }
        }
    }

    /// <inheritdoc />
    public DateTimeOffset? LastUpdate
    {
        get
        {
            locker.EnterReadLock();
            try { return lastUpdate; }
            finally { locker.ExitReadLock(); }
        }
        set
        {
            locker.EnterWriteLock();
            try { lastUpdate = value; }
            finally { locker.ExitWriteLock(); }
        }
    }

    /// <inheritdoc />
    public DateTimeOffset DiscoverDate
    {
        get
        {
            locker.EnterReadLock();
            try { return discoverDate; }
            finally { locker.ExitReadLock(); }
        }
        set
        {
            locker.EnterWriteLock();
            try { discoverDate = value; }
            finally { locker.ExitWriteLock(); }
        }
    }

    /// <inheritdoc />
    public DeviceStatus Status
    {
        get
        {
            locker.EnterReadLock();
            try { return status; }
            finally { locker.ExitReadLock(); }
        }
        set
        {
            locker.EnterWriteLock();
            try { status = value; }
            finally { locker.ExitWriteLock(); }
        }
    }

    /// <inheritdoc />
    public string? Fingerprint
    {
        get => InterlockedHelper.GetValue(ref fingerprint!);
        set => InterlockedHelper.SetValue(ref fingerprint, value);
    }

    /// <inheritdoc />
    public string? ActiveIpAddress
    {
        get => InterlockedHelper.GetValue(ref activeIpAddress!);
        set => InterlockedHelper.SetValue(ref activeIpAddress, value);
    }

    /// <inheritdoc />
    public DateTimeOffset? LastSeenTime
    {
        get
        {
            locker.EnterReadLock();
            try { return lastSeenTime; }
            finally { locker.ExitReadLock(); }
        }
        set
        {
            locker.EnterWriteLock();
            try { lastSeenTime = value; }
            finally { locker.ExitWriteLock(); }
        }
    }

    /// <inheritdoc />
    public ConnectionStatus ConnectionStatus
    {
        get
        {
            locker.EnterReadLock();
            try { return connectionStatus; }
            finally { locker.ExitReadLock(); }
        }
        set
        {
            locker.EnterWriteLock();
            try { connectionStatus = value; }
            finally { locker.ExitWriteLock(); }
        }
    }

    /// <inheritdoc />
    public DateTimeOffset? LastConnectionCheckTime
    {
        get
        {
            locker.EnterReadLock();
            try { return lastConnectionCheckTime; }
            finally { locker.ExitReadLock(); }
        }
        set
        {
            locker.EnterWriteLock();
            try { lastConnectionCheckTime = value; }
            finally { locker.ExitWriteLock(); }
        }
    }

    /// <inheritdoc />
    public DateTimeOffset? LastConnectionUpdateTime
    {
        get
        {
            locker.EnterReadLock();
            try { return lastConnectionUpdateTime; }
            finally { locker.ExitReadLock(); }
        }
        set
        {
            locker.EnterWriteLock();
            try { lastConnectionUpdateTime = value; }
            finally { locker.ExitWriteLock(); }
        }
    }

    /// <inheritdoc />
    public int? RemoteControlPaId
    {
        get
        {
            locker.EnterReadLock();
            try { return remoteControlPaId; }
            finally { locker.ExitReadLock(); }
        }
        set
        {
            locker.EnterWriteLock();
            try { remoteControlPaId = value; }
            finally { locker.ExitWriteLock(); }
        }
    }

    /// <inheritdoc />
    public ComplianceStatus ComplianceStatus
    {
        get
        {
            locker.EnterReadLock();
            try { return complianceStatus; }
            finally { locker.ExitReadLock(); }
        }
        set
        {
            locker.EnterWriteLock();
            try { complianceStatus = value; }
            finally { locker.ExitWriteLock(); }
        }
    }

    /// <inheritdoc />
    public bool NewFirmwareAvailable
    {
        get => InterlockedHelper.GetValue(ref newFirmwareAvailable) != 0;
        set => InterlockedHelper.SetValue(ref newFirmwareAvailable, value ? 1 : 0);
    }

    /// <summary>
    /// Static and typed on IDevice, so it reads any device implementation through its public
    /// properties, not this class's fields. Known keys return true even when the source value is
    /// null: a device with no Name or ActiveIpAddress, or with a null date, yields true with a null
    /// retValue.
    /// </summary>
    internal static bool TryGetSynthetic(IDevice device, string synthPropName, [NotNullWhen(true)] out string? retValue)
    {
        // Keys are matched exactly and case-sensitively. They are the same names ApplySynthetics
        // uses for the entries in its returned dictionary.
        switch (synthPropName)
        {
            // Returns the stored name as it is. The 150-character cut happens only when
            // ApplySynthetics stores a new name.
            case "synthetic#device_name":
                retValue = device.Name;
                return true;
            case "synthetic#device_status":
                var deviceStatus = device.Status;
                // Rendered with ToString, so the text is whatever DeviceStatus produces. For an
                // enum, that is the member name, not its number.
                retValue = deviceStatus.ToString();
                return true;
            case "synthetic#active_ip_address":
                retValue = device.ActiveIpAddress;
                return true;
            case "synthetic#last_seen_time":
                var lastSeenTime = device.LastSeenTime;
                // Dates are converted to UTC and written with a literal Z and millisecond
                // precision. For example, 2024-03-05 14:07:09.123 at +02:00 gives
                // "2024-03-05T12:07:09.123Z".
                retValue = lastSeenTime?.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
                return true;
            case "synthetic#connection_status":
                retValue = device.ConnectionStatus.ToString();
                return true;
            case "synthetic#last_connection_check_time":
                var lastConnCheckTime = device.LastConnectionCheckTime;
                // Uses the same UTC, millisecond, literal-Z format as the last-seen time. A null
                // time gives a null result.
                retValue = lastConnCheckTime?.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
                return true;
            case "synthetic#last_connection_update_time":
                var lastConnUpdateTime = device.LastConnectionUpdateTime;
                retValue = lastConnUpdateTime?.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
                return true;
            case "synthetic#last_update":
                var lastUpdate = device.LastUpdate;
                retValue = lastUpdate?.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
                return true;
            case "synthetic#approval_date":
                var approvedDate = device.ApprovalDate;
                retValue = approvedDate?.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
                return true;
            case "synthetic#discover_date":
                var discoveryDate = device.DiscoverDate;
                // DiscoverDate is not nullable, so this case never yields null. An unset date
                // gives 0001-01-01T00:00:00.000Z.
                retValue = discoveryDate.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
                return true;
            case "synthetic#compliance_status":
                var complianceStatus = device.ComplianceStatus;
                retValue = complianceStatus.ToString();
                return true;
            case "synthetic#new_firmware_available":
                var isNewFirmwareAvailable = device.NewFirmwareAvailable;
                // bool.ToString gives "True" or "False" with a capital letter. This matches the
                // text ApplySynthetics stores for this key.
                retValue = isNewFirmwareAvailable.ToString();
                return true;
            default:
                // An unknown key returns false with a message in retValue rather than null.
                // Callers must check the return value, not only whether the output is null.
                retValue = "unknown property " + synthPropName;
                return false;
        }
    }

    /// <summary>
    /// Walks the DTO field by field in a fixed order. A field is looked at only if IsModified
    /// reports it, and written only if its new value differs from the current one, so an unmodified
    /// or equal field leaves both results alone. Any written field sets changed, but only 10 of the
    /// 21 fields add a dictionary entry. Description, the four protocol and type ids, InternalId,
    /// the three flags, Fingerprint and RemoteControlPaId change the device without one, so changed
    /// can be true while the dictionary is empty.
    /// </summary>
    internal (bool hasChanged, Dictionary<string, string> newSynthProps) ApplySynthetics(SyntheticDTO synthetics)
    {
        // Holds only values that changed during this call, as text keyed by the names
        // TryGetSynthetic accepts. Values can be null, for example when a date or address is
        // cleared.
        var current = new Dictionary<string, string>();
        var changed = false;

        if (synthetics.IsModified(nameof(SyntheticDTO.Name)))
        {
            // The name is cut with TruncateWithEllipsis at limit 150 before the comparison. An
            // incoming long name whose cut form equals the stored name therefore counts as
            // unchanged, and both the stored and the reported value are the cut text.
            var newName = synthetics.Name.TruncateWithEllipsis(150);
            if (newName != Name)
            {
                Name = newName;
                current["synthetic#device_name"] = newName;
                changed = true;
            }
        }

        if (synthetics.IsModified(nameof(SyntheticDTO.Description)))
        {
            if (synthetics.Description != Description)
            {
                Description = synthetics.Description;
                changed = true;
            }
        }

        if (synthetics.IsModified(nameof(SyntheticDTO.DeviceTypeId)))
        {
            var newVal = synthetics.DeviceTypeId;
            if (newVal != DeviceTypeId)
            {
                DeviceTypeId = synthetics.DeviceTypeId;
                changed = true;
            }
        }

        if (synthetics.IsModified(nameof(SyntheticDTO.ProtocolAdapterId)))
        {
            var newVal = synthetics.ProtocolAdapterId;
            if (newVal != ProtocolAdapterId)
            {
                ProtocolAdapterId = synthetics.ProtocolAdapterId;
                changed = true;
            }
        }

        if (synthetics.IsModified(nameof(SyntheticDTO.ProtocolId)))
        {
            if (synthetics.ProtocolId != ProtocolId)
            {
                ProtocolId = synthetics.ProtocolId;
                changed = true;
            }
        }

        if (synthetics.IsModified(nameof(SyntheticDTO.ProtocolInstanceId)))
        {
            var newVal = synthetics.ProtocolInstanceId;
            if (newVal != ProtocolInstanceId)
            {
                ProtocolInstanceId = synthetics.ProtocolInstanceId;
                changed = true;
            }
        }

        if (synthetics.IsModified(nameof(SyntheticDTO.InternalId)))
        {
            if (synthetics.InternalId != InternalId)
            {
                InternalId = synthetics.InternalId;
                changed = true;
            }
        }

        if (synthetics.IsModified(nameof(SyntheticDTO.Approved)))
        {
            // The flag is compared through the bool property, so the stored 0/1 int is converted
            // before the comparison.
            if (synthetics.Approved != Approved)
            {
                Approved = synthetics.Approved;
                changed = true;
            }
        }

        if (synthetics.IsModified(nameof(SyntheticDTO.Deleted)))
        {
            if (synthetics.Deleted != Deleted)
            {
                Deleted = synthetics.Deleted;
                changed = true;
            }
        }

        if (synthetics.IsModified(nameof(SyntheticDTO.UnenrolledManually)))
        {
            if (synthetics.UnenrolledManually != UnenrolledManually)
            {
                UnenrolledManually = synthetics.UnenrolledManually;
                changed = true;
            }
        }

        if (synthetics.IsModified(nameof(SyntheticDTO.ApprovalDate)))
        {
            var newVal = synthetics.ApprovalDate;
            if (newVal != approvalDate)
            {
                ApprovalDate = synthetics.ApprovalDate;
                // Uses the round-trip "O" format, which keeps the original offset and seven
                // fractional digits. This differs from the UTC, millisecond, Z-suffixed text
                // TryGetSynthetic returns for the same key. A cleared date stores null.
                current["synthetic#approval_date"] = synthetics.ApprovalDate?.ToString("O");
                changed = true;
            }
        }

        if (synthetics.IsModified(nameof(SyntheticDTO.DiscoverDate)))
        {
            if (synthetics.DiscoverDate != DiscoverDate)
            {
                DiscoverDate = synthetics.DiscoverDate;
                // The date is not nullable, so this entry is always text, never null.
                current["synthetic#discover_date"] = synthetics.DiscoverDate.ToString("O");
                changed = true;
            }
        }

        if (synthetics.IsModified(nameof(SyntheticDTO.Status)))
        {
            if (synthetics.Status != Status)
            {
                Status = synthetics.Status;
                // Uses the same ToString rendering as TryGetSynthetic, so both give the same text
                // for a status.
                current["synthetic#device_status"] = synthetics.Status.ToString();
                changed = true;
            }
        }

        if (synthetics.IsModified(nameof(SyntheticDTO.Fingerprint)))
        {
            if (synthetics.Fingerprint != Fingerprint)
            {
                Fingerprint = synthetics.Fingerprint;
                changed = true;
            }
        }

        if (synthetics.IsModified(nameof(SyntheticDTO.ActiveIpAddress)))
        {
            if (synthetics.ActiveIpAddress != ActiveIpAddress)
            {
                ActiveIpAddress = synthetics.ActiveIpAddress;
                // A cleared address is stored and reported as null.
                current["synthetic#active_ip_address"] = synthetics.ActiveIpAddress;
                changed = true;
            }
        }

        if (synthetics.IsModified(nameof(SyntheticDTO.LastSeenTime)))
        {
            var newVal = synthetics.LastSeenTime;
            if (newVal != lastSeenTime)
            {
                LastSeenTime = synthetics.LastSeenTime;
                current["synthetic#last_seen_time"] = synthetics.LastSeenTime?.ToString("O");
                changed = true;
            }
        }

        if (synthetics.IsModified(nameof(SyntheticDTO.ConnectionStatus)))
        {
            if (synthetics.ConnectionStatus != connectionStatus)
            {
                ConnectionStatus = synthetics.ConnectionStatus;
                current["synthetic#connection_status"] = synthetics.ConnectionStatus.ToString();
                // A changed connection status also stamps LastConnectionUpdateTime with the
                // current UTC time. That field has no block of its own here, so this is the only
                // place this method sets it. Both new values go into the dictionary, the time as
                // round-trip text ending in +00:00.
                LastConnectionUpdateTime = DateTimeOffset.UtcNow;
                current["synthetic#last_connection_update_time"] = LastConnectionUpdateTime.Value.ToString("o");
                changed = true;
            }
        }

        if (synthetics.IsModified(nameof(SyntheticDTO.LastConnectionCheckTime)))
        {
            var newVal = synthetics.LastConnectionCheckTime;
            if (newVal != LastConnectionCheckTime)
            {
                LastConnectionCheckTime = synthetics.LastConnectionCheckTime;
                // Uses the default ToString rather than "O", so this text follows the current
                // culture's date format. A null time gives an empty string, not null.
                current["synthetic#last_connection_check_time"] = synthetics.LastConnectionCheckTime.ToString();
                changed = true;
            }
        }

        if (synthetics.IsModified(nameof(SyntheticDTO.ComplianceStatus)))
        {
            if (synthetics.ComplianceStatus != ComplianceStatus)
            {
                ComplianceStatus = synthetics.ComplianceStatus;
                current["synthetic#compliance_status"] = synthetics.ComplianceStatus.ToString();
                changed = true;
            }
        }

        if (synthetics.IsModified(nameof(SyntheticDTO.RemoteControlPaId)))
        {
            var newVal = synthetics.RemoteControlPaId;
            if (newVal != RemoteControlPaId)
            {
                RemoteControlPaId = synthetics.RemoteControlPaId;
                changed = true;
            }
        }

        if (synthetics.IsModified(nameof(SyntheticDTO.NewFirmwareAvailable)))
        {
            // The DTO value is nullable. A null is skipped, since it has no bool to store.
            var newVal = synthetics.NewFirmwareAvailable;
            if (newVal.HasValue && newVal != NewFirmwareAvailable)
            {
                NewFirmwareAvailable = newVal.Value;
                // newVal is a bool? that has a value here, so this gives "True" or "False", as
                // TryGetSynthetic does.
                current["synthetic#new_firmware_available"] = newVal.ToString();
                changed = true;
            }
        }

        // Returned even when nothing was written, as false with an empty dictionary, so callers
        // never receive a null dictionary.
        return (changed, current);
    }

    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// </summary>
    /// <param name="obj">The object to compare with the current object.</param>
    /// <returns>true if the specified object is equal to the current object; otherwise, false.</returns>
    public override bool Equals(object? obj) => obj is IDevice device ? Id == device.Id : false;
    /// <summary>
    /// Serves as the default hash function.
    /// </summary>
    /// <returns>A hash code for the current object.</returns>
    public override int GetHashCode() => Id;

    /// <summary>
    /// Compares the current instance with another object of the same type and returns an integer that indicates whether the 
    /// current instance precedes, follows, or occurs in the same position in the sort order as the other object.
    /// </summary>
    /// <remarks>The comparison is based on the Id property of each object. This method is useful for 
    /// sorting collections of CachedDevice objects by their identifier.</remarks>
    /// <param name="other">The object to compare with the current instance. This parameter cannot be null.</param>
    /// <returns>A value less than zero if the current instance precedes other in the sort order; zero if they occur in the 
    /// same position; or a value greater than zero if the current instance follows other in the sort order.</returns>
    public int CompareTo(IDevice other) => Id.CompareTo(other.Id);
}
