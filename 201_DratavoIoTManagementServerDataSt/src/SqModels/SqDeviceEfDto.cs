/*
 * Maps rows of the TblDevices table to and from an immutable device record through SqExpress.
 * Reading can go three ways: by plain column name (Read), by prefixed alias (ReadWithPrefix,
 * paired with GetColumnsWithPrefix), or by position from an offset (ReadOrdinal, paired with the
 * order of GetColumns). Writing goes through the mapping methods, which tell a SqExpress data-map
 * setter which property fills which column, with Id split off as the only key for updates. Two
 * private singleton adapters expose these static methods through the SqExpress reader and updater
 * interfaces. Because properties cannot be set after construction, the With methods make edited
 * copies.
 */
using SqExpress;
using SqExpress.QueryBuilders.RecordSetter;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Select.SelectItems;
using Dratavo.IoT.ManagementServer.DataStructures.SqTables;

namespace Dratavo.IoT.ManagementServer.DataStructures.SqModels;

/// <summary>
/// Each of the 21 properties lines up with one TblDevices column, and the same order appears in the
/// constructor, GetColumns, GetColumnsWithPrefix and the offsets in ReadOrdinal. Adding or moving a
/// column means changing all of them together, or ordinal reads will fill the wrong properties.
/// </summary>
public class SqDeviceEfDto
{
    /// <summary>
    /// Stores each argument as given with no checks, so null strings and any integer status values
    /// pass straight through. The nullable parameters are the ones whose column reads in Read yield
    /// nullable values.
    /// </summary>
    public SqDeviceEfDto(int id, string name, string description, int? deviceTypeId, int? protocolAdapterId, int protocolId, int? protocolInstanceId, string internalId, bool approved, bool deleted, DateTimeOffset? approvalDate, DateTimeOffset? lastUpdate, DateTimeOffset discoverDate, int status, string activeIpAddress, DateTimeOffset? lastSeenTime, int connectionStatus, DateTimeOffset? lastConnectionCheckTime, DateTimeOffset? lastConnectionUpdateTime, int complianceStatus, bool newFirmwareAvailable)
    {
        Id = id;
        Name = name;
        Description = description;
        DeviceTypeId = deviceTypeId;
        ProtocolAdapterId = protocolAdapterId;
        ProtocolId = protocolId;
        ProtocolInstanceId = protocolInstanceId;
        InternalId = internalId;
        Approved = approved;
        Deleted = deleted;
        ApprovalDate = approvalDate;
        LastUpdate = lastUpdate;
        DiscoverDate = discoverDate;
        Status = status;
        ActiveIpAddress = activeIpAddress;
        LastSeenTime = lastSeenTime;
        ConnectionStatus = connectionStatus;
        LastConnectionCheckTime = lastConnectionCheckTime;
        LastConnectionUpdateTime = lastConnectionUpdateTime;
        ComplianceStatus = complianceStatus;
        NewFirmwareAvailable = newFirmwareAvailable;
    }

    /// <summary>
    /// Looks up each value by the column's own name in the record, so it suits a query that
    /// selected the TblDevices columns without aliases, such as one built from GetColumns. For a
    /// result where two tables share column names, ReadWithPrefix or ReadOrdinal keep the lookups
    /// apart.
    /// </summary>
    public static SqDeviceEfDto Read(ISqDataRecordReader record, TblDevices table)
    {
        return new SqDeviceEfDto(table.Id.Read(record), table.Name.Read(record), table.Description.Read(record), table.DeviceTypeId.Read(record), table.ProtocolAdapterId.Read(record), table.ProtocolId.Read(record), table.ProtocolInstanceId.Read(record), table.InternalId.Read(record), table.Approved.Read(record), table.Deleted.Read(record), table.ApprovalDate.Read(record), table.LastUpdate.Read(record), table.DiscoverDate.Read(record), table.Status.Read(record), table.ActiveIpAddress.Read(record), table.LastSeenTime.Read(record), table.ConnectionStatus.Read(record), table.LastConnectionCheckTime.Read(record), table.LastConnectionUpdateTime.Read(record), table.ComplianceStatus.Read(record), table.NewFirmwareAvailable.Read(record));
    }

    /// <summary>
    /// Looks up each value under the prefix plus the column name, which is the same string
    /// GetColumnsWithPrefix uses as the alias in the select list, so both calls must get the same
    /// prefix. For example, prefix "dev_" turns a column named Name into the alias dev_Name.
    /// </summary>
    public static SqDeviceEfDto ReadWithPrefix(ISqDataRecordReader record, TblDevices table, string prefix)
    {
        return new SqDeviceEfDto(table.Id.Read(record, prefix + table.Id.ColumnName.Name), table.Name.Read(record, prefix + table.Name.ColumnName.Name), table.Description.Read(record, prefix + table.Description.ColumnName.Name), table.DeviceTypeId.Read(record, prefix + table.DeviceTypeId.ColumnName.Name), table.ProtocolAdapterId.Read(record, prefix + table.ProtocolAdapterId.ColumnName.Name), table.ProtocolId.Read(record, prefix + table.ProtocolId.ColumnName.Name), table.ProtocolInstanceId.Read(record, prefix + table.ProtocolInstanceId.ColumnName.Name), table.InternalId.Read(record, prefix + table.InternalId.ColumnName.Name), table.Approved.Read(record, prefix + table.Approved.ColumnName.Name), table.Deleted.Read(record, prefix + table.Deleted.ColumnName.Name), table.ApprovalDate.Read(record, prefix + table.ApprovalDate.ColumnName.Name), table.LastUpdate.Read(record, prefix + table.LastUpdate.ColumnName.Name), table.DiscoverDate.Read(record, prefix + table.DiscoverDate.ColumnName.Name), table.Status.Read(record, prefix + table.Status.ColumnName.Name), table.ActiveIpAddress.Read(record, prefix + table.ActiveIpAddress.ColumnName.Name), table.LastSeenTime.Read(record, prefix + table.LastSeenTime.ColumnName.Name), table.ConnectionStatus.Read(record, prefix + table.ConnectionStatus.ColumnName.Name), table.LastConnectionCheckTime.Read(record, prefix + table.LastConnectionCheckTime.ColumnName.Name), table.LastConnectionUpdateTime.Read(record, prefix + table.LastConnectionUpdateTime.ColumnName.Name), table.ComplianceStatus.Read(record, prefix + table.ComplianceStatus.ColumnName.Name), table.NewFirmwareAvailable.Read(record, prefix + table.NewFirmwareAvailable.ColumnName.Name));
    }

    /// <summary>
    /// Reads by position: offset is the index of the Id value and each later property sits one
    /// further along, so the select list must hold these 21 columns contiguously in GetColumns
    /// order. With offset 4, Id is read at 4, Name at 5 and NewFirmwareAvailable at 24; an offset
    /// of 0 suits a select list that starts with GetColumns(table).
    /// </summary>
    public static SqDeviceEfDto ReadOrdinal(ISqDataRecordReader record, TblDevices table, int offset)
    {
        return new SqDeviceEfDto(table.Id.Read(record, offset), table.Name.Read(record, offset + 1), table.Description.Read(record, offset + 2), table.DeviceTypeId.Read(record, offset + 3), table.ProtocolAdapterId.Read(record, offset + 4), table.ProtocolId.Read(record, offset + 5), table.ProtocolInstanceId.Read(record, offset + 6), table.InternalId.Read(record, offset + 7), table.Approved.Read(record, offset + 8), table.Deleted.Read(record, offset + 9), table.ApprovalDate.Read(record, offset + 10), table.LastUpdate.Read(record, offset + 11), table.DiscoverDate.Read(record, offset + 12), table.Status.Read(record, offset + 13), table.ActiveIpAddress.Read(record, offset + 14), table.LastSeenTime.Read(record, offset + 15), table.ConnectionStatus.Read(record, offset + 16), table.LastConnectionCheckTime.Read(record, offset + 17), table.LastConnectionUpdateTime.Read(record, offset + 18), table.ComplianceStatus.Read(record, offset + 19), table.NewFirmwareAvailable.Read(record, offset + 20));
    }

    public int Id { get; }

    public string Name { get; }

    public string Description { get; }

    /// <summary>
    /// Nullable like ProtocolAdapterId, ProtocolInstanceId and every timestamp except DiscoverDate;
    /// null here is what the column read yields for a database null, not a default value.
    /// </summary>
    public int? DeviceTypeId { get; }

    public int? ProtocolAdapterId { get; }

    public int ProtocolId { get; }

    public int? ProtocolInstanceId { get; }

    public string InternalId { get; }

    public bool Approved { get; }

    public bool Deleted { get; }

    public DateTimeOffset? ApprovalDate { get; }

    public DateTimeOffset? LastUpdate { get; }

    public DateTimeOffset DiscoverDate { get; }

    public int Status { get; }

    public string ActiveIpAddress { get; }

    public DateTimeOffset? LastSeenTime { get; }

    public int ConnectionStatus { get; }

    public DateTimeOffset? LastConnectionCheckTime { get; }

    public DateTimeOffset? LastConnectionUpdateTime { get; }

    public int ComplianceStatus { get; }

    public bool NewFirmwareAvailable { get; }


    /// <summary>
    /// Each With method builds a new instance that copies every other property and replaces only
    /// the named one, leaving the receiver unchanged. Chaining them, as in
    /// dto.WithName(n).WithStatus(2), allocates one object per call.
    /// </summary>
    public SqDeviceEfDto WithId(int id)
    {
        return new SqDeviceEfDto(id, Name, Description, DeviceTypeId, ProtocolAdapterId, ProtocolId, ProtocolInstanceId, InternalId, Approved, Deleted, ApprovalDate, LastUpdate, DiscoverDate, Status, ActiveIpAddress, LastSeenTime, ConnectionStatus, LastConnectionCheckTime, LastConnectionUpdateTime, ComplianceStatus, NewFirmwareAvailable);
    }

    public SqDeviceEfDto WithName(string name)
    {
        return new SqDeviceEfDto(Id, name, Description, DeviceTypeId, ProtocolAdapterId, ProtocolId, ProtocolInstanceId, InternalId, Approved, Deleted, ApprovalDate, LastUpdate, DiscoverDate, Status, ActiveIpAddress, LastSeenTime, ConnectionStatus, LastConnectionCheckTime, LastConnectionUpdateTime, ComplianceStatus, NewFirmwareAvailable);
    }

    public SqDeviceEfDto WithDescription(string description)
    {
        return new SqDeviceEfDto(Id, Name, description, DeviceTypeId, ProtocolAdapterId, ProtocolId, ProtocolInstanceId, InternalId, Approved, Deleted, ApprovalDate, LastUpdate, DiscoverDate, Status, ActiveIpAddress, LastSeenTime, ConnectionStatus, LastConnectionCheckTime, LastConnectionUpdateTime, ComplianceStatus, NewFirmwareAvailable);
    }

    public SqDeviceEfDto WithDeviceTypeId(int? deviceTypeId)
    {
        return new SqDeviceEfDto(Id, Name, Description, deviceTypeId, ProtocolAdapterId, ProtocolId, ProtocolInstanceId, InternalId, Approved, Deleted, ApprovalDate, LastUpdate, DiscoverDate, Status, ActiveIpAddress, LastSeenTime, ConnectionStatus, LastConnectionCheckTime, LastConnectionUpdateTime, ComplianceStatus, NewFirmwareAvailable);
    }

    public SqDeviceEfDto WithProtocolAdapterId(int? protocolAdapterId)
    {
        return new SqDeviceEfDto(Id, Name, Description, DeviceTypeId, protocolAdapterId, ProtocolId, ProtocolInstanceId, InternalId, Approved, Deleted, ApprovalDate, LastUpdate, DiscoverDate, Status, ActiveIpAddress, LastSeenTime, ConnectionStatus, LastConnectionCheckTime, LastConnectionUpdateTime, ComplianceStatus, NewFirmwareAvailable);
    }

    public SqDeviceEfDto WithProtocolId(int protocolId)
    {
        return new SqDeviceEfDto(Id, Name, Description, DeviceTypeId, ProtocolAdapterId, protocolId, ProtocolInstanceId, InternalId, Approved, Deleted, ApprovalDate, LastUpdate, DiscoverDate, Status, ActiveIpAddress, LastSeenTime, ConnectionStatus, LastConnectionCheckTime, LastConnectionUpdateTime, ComplianceStatus, NewFirmwareAvailable);
    }

    public SqDeviceEfDto WithProtocolInstanceId(int? protocolInstanceId)
    {
        return new SqDeviceEfDto(Id, Name, Description, DeviceTypeId, ProtocolAdapterId, ProtocolId, protocolInstanceId, InternalId, Approved, Deleted, ApprovalDate, LastUpdate, DiscoverDate, Status, ActiveIpAddress, LastSeenTime, ConnectionStatus, LastConnectionCheckTime, LastConnectionUpdateTime, ComplianceStatus, NewFirmwareAvailable);
    }

    public SqDeviceEfDto WithInternalId(string internalId)
    {
        return new SqDeviceEfDto(Id, Name, Description, DeviceTypeId, ProtocolAdapterId, ProtocolId, ProtocolInstanceId, internalId, Approved, Deleted, ApprovalDate, LastUpdate, DiscoverDate, Status, ActiveIpAddress, LastSeenTime, ConnectionStatus, LastConnectionCheckTime, LastConnectionUpdateTime, ComplianceStatus, NewFirmwareAvailable);
    }

    public SqDeviceEfDto WithApproved(bool approved)
    {
        return new SqDeviceEfDto(Id, Name, Description, DeviceTypeId, ProtocolAdapterId, ProtocolId, ProtocolInstanceId, InternalId, approved, Deleted, ApprovalDate, LastUpdate, DiscoverDate, Status, ActiveIpAddress, LastSeenTime, ConnectionStatus, LastConnectionCheckTime, LastConnectionUpdateTime, ComplianceStatus, NewFirmwareAvailable);
    }

    public SqDeviceEfDto WithDeleted(bool deleted)
    {
        return new SqDeviceEfDto(Id, Name, Description, DeviceTypeId, ProtocolAdapterId, ProtocolId, ProtocolInstanceId, InternalId, Approved, deleted, ApprovalDate, LastUpdate, DiscoverDate, Status, ActiveIpAddress, LastSeenTime, ConnectionStatus, LastConnectionCheckTime, LastConnectionUpdateTime, ComplianceStatus, NewFirmwareAvailable);
    }

    public SqDeviceEfDto WithApprovalDate(DateTimeOffset? approvalDate)
    {
        return new SqDeviceEfDto(Id, Name, Description, DeviceTypeId, ProtocolAdapterId, ProtocolId, ProtocolInstanceId, InternalId, Approved, Deleted, approvalDate, LastUpdate, DiscoverDate, Status, ActiveIpAddress, LastSeenTime, ConnectionStatus, LastConnectionCheckTime, LastConnectionUpdateTime, ComplianceStatus, NewFirmwareAvailable);
    }

    public SqDeviceEfDto WithLastUpdate(DateTimeOffset? lastUpdate)
    {
        return new SqDeviceEfDto(Id, Name, Description, DeviceTypeId, ProtocolAdapterId, ProtocolId, ProtocolInstanceId, InternalId, Approved, Deleted, ApprovalDate, lastUpdate, DiscoverDate, Status, ActiveIpAddress, LastSeenTime, ConnectionStatus, LastConnectionCheckTime, LastConnectionUpdateTime, ComplianceStatus, NewFirmwareAvailable);
    }

    public SqDeviceEfDto WithDiscoverDate(DateTimeOffset discoverDate)
    {
        return new SqDeviceEfDto(Id, Name, Description, DeviceTypeId, ProtocolAdapterId, ProtocolId, ProtocolInstanceId, InternalId, Approved, Deleted, ApprovalDate, LastUpdate, discoverDate, Status, ActiveIpAddress, LastSeenTime, ConnectionStatus, LastConnectionCheckTime, LastConnectionUpdateTime, ComplianceStatus, NewFirmwareAvailable);
    }

    public SqDeviceEfDto WithStatus(int status)
    {
        return new SqDeviceEfDto(Id, Name, Description, DeviceTypeId, ProtocolAdapterId, ProtocolId, ProtocolInstanceId, InternalId, Approved, Deleted, ApprovalDate, LastUpdate, DiscoverDate, status, ActiveIpAddress, LastSeenTime, ConnectionStatus, LastConnectionCheckTime, LastConnectionUpdateTime, ComplianceStatus, NewFirmwareAvailable);
    }

    public SqDeviceEfDto WithActiveIpAddress(string activeIpAddress)
    {
        return new SqDeviceEfDto(Id, Name, Description, DeviceTypeId, ProtocolAdapterId, ProtocolId, ProtocolInstanceId, InternalId, Approved, Deleted, ApprovalDate, LastUpdate, DiscoverDate, Status, activeIpAddress, LastSeenTime, ConnectionStatus, LastConnectionCheckTime, LastConnectionUpdateTime, ComplianceStatus, NewFirmwareAvailable);
    }

    public SqDeviceEfDto WithLastSeenTime(DateTimeOffset? lastSeenTime)
    {
        return new SqDeviceEfDto(Id, Name, Description, DeviceTypeId, ProtocolAdapterId, ProtocolId, ProtocolInstanceId, InternalId, Approved, Deleted, ApprovalDate, LastUpdate, DiscoverDate, Status, ActiveIpAddress, lastSeenTime, ConnectionStatus, LastConnectionCheckTime, LastConnectionUpdateTime, ComplianceStatus, NewFirmwareAvailable);
    }

    public SqDeviceEfDto WithConnectionStatus(int connectionStatus)
    {
        return new SqDeviceEfDto(Id, Name, Description, DeviceTypeId, ProtocolAdapterId, ProtocolId, ProtocolInstanceId, InternalId, Approved, Deleted, ApprovalDate, LastUpdate, DiscoverDate, Status, ActiveIpAddress, LastSeenTime, connectionStatus, LastConnectionCheckTime, LastConnectionUpdateTime, ComplianceStatus, NewFirmwareAvailable);
    }

    public SqDeviceEfDto WithLastConnectionCheckTime(DateTimeOffset? lastConnectionCheckTime)
    {
        return new SqDeviceEfDto(Id, Name, Description, DeviceTypeId, ProtocolAdapterId, ProtocolId, ProtocolInstanceId, InternalId, Approved, Deleted, ApprovalDate, LastUpdate, DiscoverDate, Status, ActiveIpAddress, LastSeenTime, ConnectionStatus, lastConnectionCheckTime, LastConnectionUpdateTime, ComplianceStatus, NewFirmwareAvailable);
    }

    public SqDeviceEfDto WithLastConnectionUpdateTime(DateTimeOffset? lastConnectionUpdateTime)
    {
        return new SqDeviceEfDto(Id, Name, Description, DeviceTypeId, ProtocolAdapterId, ProtocolId, ProtocolInstanceId, InternalId, Approved, Deleted, ApprovalDate, LastUpdate, DiscoverDate, Status, ActiveIpAddress, LastSeenTime, ConnectionStatus, LastConnectionCheckTime, lastConnectionUpdateTime, ComplianceStatus, NewFirmwareAvailable);
    }

    public SqDeviceEfDto WithComplianceStatus(int complianceStatus)
    {
        return new SqDeviceEfDto(Id, Name, Description, DeviceTypeId, ProtocolAdapterId, ProtocolId, ProtocolInstanceId, InternalId, Approved, Deleted, ApprovalDate, LastUpdate, DiscoverDate, Status, ActiveIpAddress, LastSeenTime, ConnectionStatus, LastConnectionCheckTime, LastConnectionUpdateTime, complianceStatus, NewFirmwareAvailable);
    }

    public SqDeviceEfDto WithNewFirmwareAvailable(bool newFirmwareAvailable)
    {
        return new SqDeviceEfDto(Id, Name, Description, DeviceTypeId, ProtocolAdapterId, ProtocolId, ProtocolInstanceId, InternalId, Approved, Deleted, ApprovalDate, LastUpdate, DiscoverDate, Status, ActiveIpAddress, LastSeenTime, ConnectionStatus, LastConnectionCheckTime, LastConnectionUpdateTime, ComplianceStatus, newFirmwareAvailable);
    }

    /// <summary>
    /// Lists the 21 columns in the exact order ReadOrdinal expects, so a select built from this
    /// array can be read back with ReadOrdinal from the array's starting position. IsNull and the
    /// reader adapter also rely on this list.
    /// </summary>
    public static TableColumn[] GetColumns(TblDevices table)
    {
        return [table.Id, table.Name, table.Description, table.DeviceTypeId, table.ProtocolAdapterId, table.ProtocolId, table.ProtocolInstanceId, table.InternalId, table.Approved, table.Deleted, table.ApprovalDate, table.LastUpdate, table.DiscoverDate, table.Status, table.ActiveIpAddress, table.LastSeenTime, table.ConnectionStatus, table.LastConnectionCheckTime, table.LastConnectionUpdateTime, table.ComplianceStatus, table.NewFirmwareAvailable];
    }

    /// <summary>
    /// Gives each column an alias of prefix plus its column name, in the same order as GetColumns.
    /// ReadWithPrefix and IsNullWithPrefix look values up by these alias strings, so the prefix
    /// passed here must match theirs. Distinct prefixes let two copies of the table appear in one
    /// select, such as in a self-join.
    /// </summary>
    public static ExprAliasedColumn[] GetColumnsWithPrefix(TblDevices table, string prefix)
    {
        return [table.Id.As(prefix + table.Id.ColumnName.Name), table.Name.As(prefix + table.Name.ColumnName.Name), table.Description.As(prefix + table.Description.ColumnName.Name), table.DeviceTypeId.As(prefix + table.DeviceTypeId.ColumnName.Name), table.ProtocolAdapterId.As(prefix + table.ProtocolAdapterId.ColumnName.Name), table.ProtocolId.As(prefix + table.ProtocolId.ColumnName.Name), table.ProtocolInstanceId.As(prefix + table.ProtocolInstanceId.ColumnName.Name), table.InternalId.As(prefix + table.InternalId.ColumnName.Name), table.Approved.As(prefix + table.Approved.ColumnName.Name), table.Deleted.As(prefix + table.Deleted.ColumnName.Name), table.ApprovalDate.As(prefix + table.ApprovalDate.ColumnName.Name), table.LastUpdate.As(prefix + table.LastUpdate.ColumnName.Name), table.DiscoverDate.As(prefix + table.DiscoverDate.ColumnName.Name), table.Status.As(prefix + table.Status.ColumnName.Name), table.ActiveIpAddress.As(prefix + table.ActiveIpAddress.ColumnName.Name), table.LastSeenTime.As(prefix + table.LastSeenTime.ColumnName.Name), table.ConnectionStatus.As(prefix + table.ConnectionStatus.ColumnName.Name), table.LastConnectionCheckTime.As(prefix + table.LastConnectionCheckTime.ColumnName.Name), table.LastConnectionUpdateTime.As(prefix + table.LastConnectionUpdateTime.ColumnName.Name), table.ComplianceStatus.As(prefix + table.ComplianceStatus.ColumnName.Name), table.NewFirmwareAvailable.As(prefix + table.NewFirmwareAvailable.ColumnName.Name)];
    }

    /// <summary>
    /// Returns true only when every TblDevices column in the record is a database null, which is
    /// how a row missing from the outer side of a join shows up; a single non-null column gives
    /// false. It checks unprefixed names, so it fits records read with Read, not with
    /// ReadWithPrefix.
    /// </summary>
    public static bool IsNull(ISqDataRecordReader record, TblDevices table)
    {
        foreach (var column in GetColumns(table))
        {
            // Stops at the first column holding a value, so a row whose Id is not null returns
            // false after one check.
            if (!record.IsDBNull(column.ColumnName.Name))
            {
                return false;
            }
        }
        // Reached only when all 21 checks found null.
        return true;
    }

    /// <summary>
    /// Runs the same test as IsNull but on the prefixed aliases. Use it with records selected
    /// through GetColumnsWithPrefix and read with ReadWithPrefix using the same prefix.
    /// </summary>
    public static bool IsNullWithPrefix(ISqDataRecordReader record, TblDevices table, string prefix)
    {
        foreach (var column in GetColumnsWithPrefix(table, prefix))
        {
            // In a prefixed result set the alias, not the column name, is the name present, which
            // is why this loop reads Alias.Name.
            if (!record.IsDBNull(column.Alias.Name))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Chains one Set per property so that all 21 columns, Id included, receive the matching value
    /// of the source record. This full mapping is what the updater adapter returns from GetMapping.
    /// </summary>
    public static IRecordSetterNext GetMapping(IDataMapSetter<TblDevices, SqDeviceEfDto> s)
    {
        return s.Set(s.Target.Id, s.Source.Id).Set(s.Target.Name, s.Source.Name).Set(s.Target.Description, s.Source.Description).Set(s.Target.DeviceTypeId, s.Source.DeviceTypeId).Set(s.Target.ProtocolAdapterId, s.Source.ProtocolAdapterId).Set(s.Target.ProtocolId, s.Source.ProtocolId).Set(s.Target.ProtocolInstanceId, s.Source.ProtocolInstanceId).Set(s.Target.InternalId, s.Source.InternalId).Set(s.Target.Approved, s.Source.Approved).Set(s.Target.Deleted, s.Source.Deleted).Set(s.Target.ApprovalDate, s.Source.ApprovalDate).Set(s.Target.LastUpdate, s.Source.LastUpdate).Set(s.Target.DiscoverDate, s.Source.DiscoverDate).Set(s.Target.Status, s.Source.Status).Set(s.Target.ActiveIpAddress, s.Source.ActiveIpAddress).Set(s.Target.LastSeenTime, s.Source.LastSeenTime).Set(s.Target.ConnectionStatus, s.Source.ConnectionStatus).Set(s.Target.LastConnectionCheckTime, s.Source.LastConnectionCheckTime).Set(s.Target.LastConnectionUpdateTime, s.Source.LastConnectionUpdateTime).Set(s.Target.ComplianceStatus, s.Source.ComplianceStatus).Set(s.Target.NewFirmwareAvailable, s.Source.NewFirmwareAvailable);
    }

    /// <summary>
    /// Maps only Id. It is the key half of the split with GetUpdateMapping, so anything that
    /// matches rows through this mapping matches on Id alone.
    /// </summary>
    public static IRecordSetterNext GetUpdateKeyMapping(IDataMapSetter<TblDevices, SqDeviceEfDto> s)
    {
        return s.Set(s.Target.Id, s.Source.Id);
    }

    /// <summary>
    /// Maps every property except Id, so together with GetUpdateKeyMapping it covers all 21 columns
    /// with no overlap, and an update through this pair never writes Id itself. A new column must
    /// be added both here and in GetMapping, or updates and full writes will disagree.
    /// </summary>
    public static IRecordSetterNext GetUpdateMapping(IDataMapSetter<TblDevices, SqDeviceEfDto> s)
    {
        return s.Set(s.Target.Name, s.Source.Name).Set(s.Target.Description, s.Source.Description).Set(s.Target.DeviceTypeId, s.Source.DeviceTypeId).Set(s.Target.ProtocolAdapterId, s.Source.ProtocolAdapterId).Set(s.Target.ProtocolId, s.Source.ProtocolId).Set(s.Target.ProtocolInstanceId, s.Source.ProtocolInstanceId).Set(s.Target.InternalId, s.Source.InternalId).Set(s.Target.Approved, s.Source.Approved).Set(s.Target.Deleted, s.Source.Deleted).Set(s.Target.ApprovalDate, s.Source.ApprovalDate).Set(s.Target.LastUpdate, s.Source.LastUpdate).Set(s.Target.DiscoverDate, s.Source.DiscoverDate).Set(s.Target.Status, s.Source.Status).Set(s.Target.ActiveIpAddress, s.Source.ActiveIpAddress).Set(s.Target.LastSeenTime, s.Source.LastSeenTime).Set(s.Target.ConnectionStatus, s.Source.ConnectionStatus).Set(s.Target.LastConnectionCheckTime, s.Source.LastConnectionCheckTime).Set(s.Target.LastConnectionUpdateTime, s.Source.LastConnectionUpdateTime).Set(s.Target.ComplianceStatus, s.Source.ComplianceStatus).Set(s.Target.NewFirmwareAvailable, s.Source.NewFirmwareAvailable);
    }

    /// <summary>
    /// Adapter that lets SqExpress code expecting a model reader use the static GetColumns, Read
    /// and ReadOrdinal above. It holds no fields, so one shared instance serves every caller.
    /// </summary>
    private class SqDeviceEfDtoReader : ISqModelReader<SqDeviceEfDto, TblDevices>
    {
        public SqDeviceEfDtoReader()
        {
        }

        /// <summary>
        /// Created once, when the nested class is first used; GetReader hands out this same object
        /// each time.
        /// </summary>
        public static SqDeviceEfDtoReader Instance { get; } = new SqDeviceEfDtoReader();

        /// <summary>
        /// The TableColumn array from the outer GetColumns is returned as a read-only list of
        /// ExprColumn. The explicit interface members keep these methods off the adapter's public
        /// surface.
        /// </summary>
        IReadOnlyList<ExprColumn> ISqModelReader<SqDeviceEfDto, TblDevices>.GetColumns(TblDevices table) => GetColumns(table);

        SqDeviceEfDto ISqModelReader<SqDeviceEfDto, TblDevices>.Read(ISqDataRecordReader record, TblDevices table) => Read(record, table);

        /// <summary>
        /// Passes the offset on unchanged, so callers going through the interface get the same
        /// position rules as ReadOrdinal.
        /// </summary>
        SqDeviceEfDto ISqModelReader<SqDeviceEfDto, TblDevices>.ReadOrdinal(ISqDataRecordReader record, TblDevices table, int offset) => ReadOrdinal(record, table, offset);
    }

    /// <summary>
    /// Adapter that exposes the three mapping methods through the key-aware updater interface:
    /// GetMapping for the full column set, and the key and non-key halves for updates. Like the
    /// reader, it carries no fields.
    /// </summary>
    private class SqDeviceEfDtoUpdater : ISqModelUpdaterKey<SqDeviceEfDto, TblDevices>
    {
        public SqDeviceEfDtoUpdater()
        {
        }

        public static SqDeviceEfDtoUpdater Instance { get; } = new SqDeviceEfDtoUpdater();

        /// <summary>
        /// GetMapping is qualified with the base ISqModelUpdater interface, while the other two
        /// members are qualified with ISqModelUpdaterKey.
        /// </summary>
        IRecordSetterNext ISqModelUpdater<SqDeviceEfDto, TblDevices>.GetMapping(IDataMapSetter<TblDevices, SqDeviceEfDto> dataMapSetter) => GetMapping(dataMapSetter);

        IRecordSetterNext ISqModelUpdaterKey<SqDeviceEfDto, TblDevices>.GetUpdateKeyMapping(IDataMapSetter<TblDevices, SqDeviceEfDto> dataMapSetter) => GetUpdateKeyMapping(dataMapSetter);

        IRecordSetterNext ISqModelUpdaterKey<SqDeviceEfDto, TblDevices>.GetUpdateMapping(IDataMapSetter<TblDevices, SqDeviceEfDto> dataMapSetter) => GetUpdateMapping(dataMapSetter);
    }

    /// <summary>
    /// Returns the shared reader adapter, so repeated calls give back the same object and allocate
    /// nothing.
    /// </summary>
    public static ISqModelReader<SqDeviceEfDto, TblDevices> GetReader() => SqDeviceEfDtoReader.Instance;

    /// <summary>
    /// Returns the shared updater adapter, typed as the key-aware interface so callers can reach
    /// GetUpdateKeyMapping and GetUpdateMapping as well as GetMapping.
    /// </summary>
    public static ISqModelUpdaterKey<SqDeviceEfDto, TblDevices> GetUpdater() => SqDeviceEfDtoUpdater.Instance;
}
