/*
 * Maps rows of the devices table to an immutable record and back, using SqExpress. Reading goes
 * through Read or ReadWithPrefix, which pull each of the 22 columns from a data record and pass
 * them to the constructor in order. GetColumns and GetColumnsWithPrefix build the matching select
 * lists, so a query built with one prefix must be read back with that same prefix. IsNull and
 * IsNullWithPrefix tell whether a row holds any value for these columns at all. Writing goes the
 * other way: GetMapping sets every column including Id, while GetUpdateKeyMapping and
 * GetUpdateMapping split Id from the rest; since no property has a setter, the With methods give
 * copies that differ in one value.
 */
using System;
using SqExpress;
using SqExpress.QueryBuilders.RecordSetter;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Select.SelectItems;
using Dratavo.Connect.ManagementServer.DataStructures.SqTables;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqModels
{
    /// <summary>
    /// Immutable snapshot of one devices row, with one get-only property per TblDevices column of
    /// the same name. The helpers below all list the columns in one fixed order, so adding a column
    /// means touching the constructor, both readers, every With method, both column lists and all
    /// three mappings.
    /// </summary>
    public class SqDeviceEfDto
    {
        /// <summary>
        /// Assigns all 22 values as given with no checks: null strings, negative ints and missing
        /// dates pass through untouched. Arguments are positional and several share a type (three
        /// int? ids, five plain ints). Swapping two same-typed neighbours, such as deviceTypeId and
        /// protocolAdapterId, still compiles and silently stores wrong data.
        /// </summary>
        public SqDeviceEfDto(int id, string name, string description, int? deviceTypeId, int? protocolAdapterId, int protocolId, int? protocolInstanceId, string internalId, bool approved, bool deleted, DateTimeOffset? approvalDate, DateTimeOffset? lastUpdate, DateTimeOffset discoverDate, int status, string activeIpAddress, DateTimeOffset? lastSeenTime, int connectionStatus, DateTimeOffset? lastConnectionCheckTime, DateTimeOffset? lastConnectionUpdateTime, int complianceStatus, bool newFirmwareAvailable, bool unenrolledManually)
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
            UnenrolledManually = unenrolledManually;
        }

        /// <summary>
        /// Reads one row by the table's own column names, so it fits a select built from GetColumns
        /// or any select that takes these columns unaliased. Each table column's Read fetches its
        /// value from the record, and the results go to the constructor in parameter order.
        /// </summary>
        public static SqDeviceEfDto Read(ISqDataRecordReader record, TblDevices table)
        {
            // Each Read result's type must match the parameter it lands in: nullable columns such
            // as ApprovalDate feed nullable parameters, while ProtocolId and DiscoverDate feed
            // non-nullable ones. Keep this argument order in step with the constructor, because
            // same-typed neighbours can be swapped without any compile error.
            return new SqDeviceEfDto(
                table.Id.Read(record),
                table.Name.Read(record),
                table.Description.Read(record),
                table.DeviceTypeId.Read(record),
                table.ProtocolAdapterId.Read(record),
                table.ProtocolId.Read(record),
                table.ProtocolInstanceId.Read(record),
                table.InternalId.Read(record),
                table.Approved.Read(record),
                table.Deleted.Read(record),
                table.ApprovalDate.Read(record),
                table.LastUpdate.Read(record),
                table.DiscoverDate.Read(record),
                table.Status.Read(record),
                table.ActiveIpAddress.Read(record),
                table.LastSeenTime.Read(record),
                table.ConnectionStatus.Read(record),
                table.LastConnectionCheckTime.Read(record),
                table.LastConnectionUpdateTime.Read(record),
                table.ComplianceStatus.Read(record),
                table.NewFirmwareAvailable.Read(record),
                table.UnenrolledManually.Read(record));
        }

        /// <summary>
        /// Works like Read, but looks up each value under the prefix plus the column's name, which
        /// is the alias GetColumnsWithPrefix gives. With prefix "dev_" and a column named Name, the
        /// value comes from the result column dev_Name. This lets several aliased copies of the
        /// columns share one result row, as long as each copy has its own prefix.
        /// </summary>
        public static SqDeviceEfDto ReadWithPrefix(ISqDataRecordReader record, TblDevices table, string prefix)
        {
            // Each lookup name is rebuilt from ColumnName.Name rather than taken from a stored
            // alias. The concatenation here and in GetColumnsWithPrefix must stay identical;
            // changing only one of them makes every lookup miss its aliased column.
            return new SqDeviceEfDto(
                table.Id.Read(record, prefix + table.Id.ColumnName.Name),
                table.Name.Read(record, prefix + table.Name.ColumnName.Name),
                table.Description.Read(record, prefix + table.Description.ColumnName.Name),
                table.DeviceTypeId.Read(record, prefix + table.DeviceTypeId.ColumnName.Name),
                table.ProtocolAdapterId.Read(record, prefix + table.ProtocolAdapterId.ColumnName.Name),
                table.ProtocolId.Read(record, prefix + table.ProtocolId.ColumnName.Name),
                table.ProtocolInstanceId.Read(record, prefix + table.ProtocolInstanceId.ColumnName.Name),
                table.InternalId.Read(record, prefix + table.InternalId.ColumnName.Name),
                table.Approved.Read(record, prefix + table.Approved.ColumnName.Name),
                table.Deleted.Read(record, prefix + table.Deleted.ColumnName.Name),
                table.ApprovalDate.Read(record, prefix + table.ApprovalDate.ColumnName.Name),
                table.LastUpdate.Read(record, prefix + table.LastUpdate.ColumnName.Name),
                table.DiscoverDate.Read(record, prefix + table.DiscoverDate.ColumnName.Name),
                table.Status.Read(record, prefix + table.Status.ColumnName.Name),
                table.ActiveIpAddress.Read(record, prefix + table.ActiveIpAddress.ColumnName.Name),
                table.LastSeenTime.Read(record, prefix + table.LastSeenTime.ColumnName.Name),
                table.ConnectionStatus.Read(record, prefix + table.ConnectionStatus.ColumnName.Name),
                table.LastConnectionCheckTime.Read(record, prefix + table.LastConnectionCheckTime.ColumnName.Name),
                table.LastConnectionUpdateTime.Read(record, prefix + table.LastConnectionUpdateTime.ColumnName.Name),
                table.ComplianceStatus.Read(record, prefix + table.ComplianceStatus.ColumnName.Name),
                table.NewFirmwareAvailable.Read(record, prefix + table.NewFirmwareAvailable.ColumnName.Name),
                table.UnenrolledManually.Read(record, prefix + table.UnenrolledManually.ColumnName.Name));
        }

        /// <summary>
        /// Row key for GetUpdateKeyMapping. GetUpdateMapping leaves it out, so an update built from
        /// the two mappings never rewrites it.
        /// </summary>
        public int Id { get; }

        public string Name { get; }

        public string Description { get; }

        /// <summary>
        /// Nullable, like ProtocolAdapterId and ProtocolInstanceId. A null here is kept as null
        /// from the record through to the mappings.
        /// </summary>
        public int? DeviceTypeId { get; }

        public int? ProtocolAdapterId { get; }

        /// <summary>
        /// The only reference id besides Id that is typed as a plain int, so it has no null state
        /// in this record.
        /// </summary>
        public int ProtocolId { get; }

        public int? ProtocolInstanceId { get; }

        /// <summary>
        /// A string held apart from the int Id. Nothing here checks it for null, format or
        /// uniqueness.
        /// </summary>
        public string InternalId { get; }

        /// <summary>
        /// Approved and Deleted are plain bools with no null state. Neither one affects any other
        /// value in this record.
        /// </summary>
        public bool Approved { get; }

        public bool Deleted { get; }

        /// <summary>
        /// Null when no approval time is stored. Nothing here ties it to Approved, so a record can
        /// be approved with no date, or carry a date while Approved is false.
        /// </summary>
        public DateTimeOffset? ApprovalDate { get; }

        public DateTimeOffset? LastUpdate { get; }

        /// <summary>
        /// Non-nullable, unlike every other date property, so each instance carries a discovery
        /// time.
        /// </summary>
        public DateTimeOffset DiscoverDate { get; }

        /// <summary>
        /// Stored as a plain int, like ConnectionStatus and ComplianceStatus. No range or enum
        /// check is done here, so any value that is read or set is kept as is.
        /// </summary>
        public int Status { get; }

        /// <summary>
        /// Kept as a plain string and never parsed, so nothing here checks that it is an address;
        /// null is kept too.
        /// </summary>
        public string ActiveIpAddress { get; }

        public DateTimeOffset? LastSeenTime { get; }

        /// <summary>
        /// Read and written independently of LastConnectionCheckTime and LastConnectionUpdateTime.
        /// This record does not keep them consistent with each other.
        /// </summary>
        public int ConnectionStatus { get; }

        public DateTimeOffset? LastConnectionCheckTime { get; }

        public DateTimeOffset? LastConnectionUpdateTime { get; }

        public int ComplianceStatus { get; }

        public bool NewFirmwareAvailable { get; }

        public bool UnenrolledManually { get; }

        /// <summary>
        /// Each With method builds a new instance with one value replaced and the other 21 copied
        /// from this one; the original is left unchanged. Chaining
        /// dto.WithName(n).WithDeleted(true) builds two new objects, and only the last holds both
        /// changes.
        /// </summary>
        public SqDeviceEfDto WithId(int id)
        {
            // A copy with a different Id makes GetUpdateKeyMapping target a different row, while
            // GetUpdateMapping writes this record's other values into that row.
            return new SqDeviceEfDto(id, this.Name, this.Description, this.DeviceTypeId, this.ProtocolAdapterId, this.ProtocolId, this.ProtocolInstanceId, this.InternalId, this.Approved, this.Deleted, this.ApprovalDate, this.LastUpdate, this.DiscoverDate, this.Status, this.ActiveIpAddress, this.LastSeenTime, this.ConnectionStatus, this.LastConnectionCheckTime, this.LastConnectionUpdateTime, this.ComplianceStatus, this.NewFirmwareAvailable, this.UnenrolledManually);
        }

        public SqDeviceEfDto WithName(string name)
        {
            return new SqDeviceEfDto(this.Id, name, this.Description, this.DeviceTypeId, this.ProtocolAdapterId, this.ProtocolId, this.ProtocolInstanceId, this.InternalId, this.Approved, this.Deleted, this.ApprovalDate, this.LastUpdate, this.DiscoverDate, this.Status, this.ActiveIpAddress, this.LastSeenTime, this.ConnectionStatus, this.LastConnectionCheckTime, this.LastConnectionUpdateTime, this.ComplianceStatus, this.NewFirmwareAvailable, this.UnenrolledManually);
        }

        public SqDeviceEfDto WithDescription(string description)
        {
            return new SqDeviceEfDto(this.Id, this.Name, description, this.DeviceTypeId, this.ProtocolAdapterId, this.ProtocolId, this.ProtocolInstanceId, this.InternalId, this.Approved, this.Deleted, this.ApprovalDate, this.LastUpdate, this.DiscoverDate, this.Status, this.ActiveIpAddress, this.LastSeenTime, this.ConnectionStatus, this.LastConnectionCheckTime, this.LastConnectionUpdateTime, this.ComplianceStatus, this.NewFirmwareAvailable, this.UnenrolledManually);
        }

        public SqDeviceEfDto WithDeviceTypeId(int? deviceTypeId)
        {
            return new SqDeviceEfDto(this.Id, this.Name, this.Description, deviceTypeId, this.ProtocolAdapterId, this.ProtocolId, this.ProtocolInstanceId, this.InternalId, this.Approved, this.Deleted, this.ApprovalDate, this.LastUpdate, this.DiscoverDate, this.Status, this.ActiveIpAddress, this.LastSeenTime, this.ConnectionStatus, this.LastConnectionCheckTime, this.LastConnectionUpdateTime, this.ComplianceStatus, this.NewFirmwareAvailable, this.UnenrolledManually);
        }

        public SqDeviceEfDto WithProtocolAdapterId(int? protocolAdapterId)
        {
            return new SqDeviceEfDto(this.Id, this.Name, this.Description, this.DeviceTypeId, protocolAdapterId, this.ProtocolId, this.ProtocolInstanceId, this.InternalId, this.Approved, this.Deleted, this.ApprovalDate, this.LastUpdate, this.DiscoverDate, this.Status, this.ActiveIpAddress, this.LastSeenTime, this.ConnectionStatus, this.LastConnectionCheckTime, this.LastConnectionUpdateTime, this.ComplianceStatus, this.NewFirmwareAvailable, this.UnenrolledManually);
        }

        /// <summary>
        /// Takes a plain int, matching the non-nullable ProtocolId property, so this copy cannot
        /// clear the protocol id.
        /// </summary>
        public SqDeviceEfDto WithProtocolId(int protocolId)
        {
            return new SqDeviceEfDto(this.Id, this.Name, this.Description, this.DeviceTypeId, this.ProtocolAdapterId, protocolId, this.ProtocolInstanceId, this.InternalId, this.Approved, this.Deleted, this.ApprovalDate, this.LastUpdate, this.DiscoverDate, this.Status, this.ActiveIpAddress, this.LastSeenTime, this.ConnectionStatus, this.LastConnectionCheckTime, this.LastConnectionUpdateTime, this.ComplianceStatus, this.NewFirmwareAvailable, this.UnenrolledManually);
        }

        public SqDeviceEfDto WithProtocolInstanceId(int? protocolInstanceId)
        {
            return new SqDeviceEfDto(this.Id, this.Name, this.Description, this.DeviceTypeId, this.ProtocolAdapterId, this.ProtocolId, protocolInstanceId, this.InternalId, this.Approved, this.Deleted, this.ApprovalDate, this.LastUpdate, this.DiscoverDate, this.Status, this.ActiveIpAddress, this.LastSeenTime, this.ConnectionStatus, this.LastConnectionCheckTime, this.LastConnectionUpdateTime, this.ComplianceStatus, this.NewFirmwareAvailable, this.UnenrolledManually);
        }

        public SqDeviceEfDto WithInternalId(string internalId)
        {
            return new SqDeviceEfDto(this.Id, this.Name, this.Description, this.DeviceTypeId, this.ProtocolAdapterId, this.ProtocolId, this.ProtocolInstanceId, internalId, this.Approved, this.Deleted, this.ApprovalDate, this.LastUpdate, this.DiscoverDate, this.Status, this.ActiveIpAddress, this.LastSeenTime, this.ConnectionStatus, this.LastConnectionCheckTime, this.LastConnectionUpdateTime, this.ComplianceStatus, this.NewFirmwareAvailable, this.UnenrolledManually);
        }

        public SqDeviceEfDto WithApproved(bool approved)
        {
            return new SqDeviceEfDto(this.Id, this.Name, this.Description, this.DeviceTypeId, this.ProtocolAdapterId, this.ProtocolId, this.ProtocolInstanceId, this.InternalId, approved, this.Deleted, this.ApprovalDate, this.LastUpdate, this.DiscoverDate, this.Status, this.ActiveIpAddress, this.LastSeenTime, this.ConnectionStatus, this.LastConnectionCheckTime, this.LastConnectionUpdateTime, this.ComplianceStatus, this.NewFirmwareAvailable, this.UnenrolledManually);
        }

        /// <summary>
        /// Only changes the flag in the copy. Nothing here removes a row or touches any other
        /// value.
        /// </summary>
        public SqDeviceEfDto WithDeleted(bool deleted)
        {
            return new SqDeviceEfDto(this.Id, this.Name, this.Description, this.DeviceTypeId, this.ProtocolAdapterId, this.ProtocolId, this.ProtocolInstanceId, this.InternalId, this.Approved, deleted, this.ApprovalDate, this.LastUpdate, this.DiscoverDate, this.Status, this.ActiveIpAddress, this.LastSeenTime, this.ConnectionStatus, this.LastConnectionCheckTime, this.LastConnectionUpdateTime, this.ComplianceStatus, this.NewFirmwareAvailable, this.UnenrolledManually);
        }

        public SqDeviceEfDto WithApprovalDate(DateTimeOffset? approvalDate)
        {
            return new SqDeviceEfDto(this.Id, this.Name, this.Description, this.DeviceTypeId, this.ProtocolAdapterId, this.ProtocolId, this.ProtocolInstanceId, this.InternalId, this.Approved, this.Deleted, approvalDate, this.LastUpdate, this.DiscoverDate, this.Status, this.ActiveIpAddress, this.LastSeenTime, this.ConnectionStatus, this.LastConnectionCheckTime, this.LastConnectionUpdateTime, this.ComplianceStatus, this.NewFirmwareAvailable, this.UnenrolledManually);
        }

        public SqDeviceEfDto WithLastUpdate(DateTimeOffset? lastUpdate)
        {
            return new SqDeviceEfDto(this.Id, this.Name, this.Description, this.DeviceTypeId, this.ProtocolAdapterId, this.ProtocolId, this.ProtocolInstanceId, this.InternalId, this.Approved, this.Deleted, this.ApprovalDate, lastUpdate, this.DiscoverDate, this.Status, this.ActiveIpAddress, this.LastSeenTime, this.ConnectionStatus, this.LastConnectionCheckTime, this.LastConnectionUpdateTime, this.ComplianceStatus, this.NewFirmwareAvailable, this.UnenrolledManually);
        }

        /// <summary>
        /// Non-nullable parameter, so a copy can change the discovery time but never clear it.
        /// </summary>
        public SqDeviceEfDto WithDiscoverDate(DateTimeOffset discoverDate)
        {
            return new SqDeviceEfDto(this.Id, this.Name, this.Description, this.DeviceTypeId, this.ProtocolAdapterId, this.ProtocolId, this.ProtocolInstanceId, this.InternalId, this.Approved, this.Deleted, this.ApprovalDate, this.LastUpdate, discoverDate, this.Status, this.ActiveIpAddress, this.LastSeenTime, this.ConnectionStatus, this.LastConnectionCheckTime, this.LastConnectionUpdateTime, this.ComplianceStatus, this.NewFirmwareAvailable, this.UnenrolledManually);
        }

        public SqDeviceEfDto WithStatus(int status)
        {
            return new SqDeviceEfDto(this.Id, this.Name, this.Description, this.DeviceTypeId, this.ProtocolAdapterId, this.ProtocolId, this.ProtocolInstanceId, this.InternalId, this.Approved, this.Deleted, this.ApprovalDate, this.LastUpdate, this.DiscoverDate, status, this.ActiveIpAddress, this.LastSeenTime, this.ConnectionStatus, this.LastConnectionCheckTime, this.LastConnectionUpdateTime, this.ComplianceStatus, this.NewFirmwareAvailable, this.UnenrolledManually);
        }

        public SqDeviceEfDto WithActiveIpAddress(string activeIpAddress)
        {
            return new SqDeviceEfDto(this.Id, this.Name, this.Description, this.DeviceTypeId, this.ProtocolAdapterId, this.ProtocolId, this.ProtocolInstanceId, this.InternalId, this.Approved, this.Deleted, this.ApprovalDate, this.LastUpdate, this.DiscoverDate, this.Status, activeIpAddress, this.LastSeenTime, this.ConnectionStatus, this.LastConnectionCheckTime, this.LastConnectionUpdateTime, this.ComplianceStatus, this.NewFirmwareAvailable, this.UnenrolledManually);
        }

        public SqDeviceEfDto WithLastSeenTime(DateTimeOffset? lastSeenTime)
        {
            return new SqDeviceEfDto(this.Id, this.Name, this.Description, this.DeviceTypeId, this.ProtocolAdapterId, this.ProtocolId, this.ProtocolInstanceId, this.InternalId, this.Approved, this.Deleted, this.ApprovalDate, this.LastUpdate, this.DiscoverDate, this.Status, this.ActiveIpAddress, lastSeenTime, this.ConnectionStatus, this.LastConnectionCheckTime, this.LastConnectionUpdateTime, this.ComplianceStatus, this.NewFirmwareAvailable, this.UnenrolledManually);
        }

        public SqDeviceEfDto WithConnectionStatus(int connectionStatus)
        {
            return new SqDeviceEfDto(this.Id, this.Name, this.Description, this.DeviceTypeId, this.ProtocolAdapterId, this.ProtocolId, this.ProtocolInstanceId, this.InternalId, this.Approved, this.Deleted, this.ApprovalDate, this.LastUpdate, this.DiscoverDate, this.Status, this.ActiveIpAddress, this.LastSeenTime, connectionStatus, this.LastConnectionCheckTime, this.LastConnectionUpdateTime, this.ComplianceStatus, this.NewFirmwareAvailable, this.UnenrolledManually);
        }

        public SqDeviceEfDto WithLastConnectionCheckTime(DateTimeOffset? lastConnectionCheckTime)
        {
            return new SqDeviceEfDto(this.Id, this.Name, this.Description, this.DeviceTypeId, this.ProtocolAdapterId, this.ProtocolId, this.ProtocolInstanceId, this.InternalId, this.Approved, this.Deleted, this.ApprovalDate, this.LastUpdate, this.DiscoverDate, this.Status, this.ActiveIpAddress, this.LastSeenTime, this.ConnectionStatus, lastConnectionCheckTime, this.LastConnectionUpdateTime, this.ComplianceStatus, this.NewFirmwareAvailable, this.UnenrolledManually);
        }

        public SqDeviceEfDto WithLastConnectionUpdateTime(DateTimeOffset? lastConnectionUpdateTime)
        {
            return new SqDeviceEfDto(this.Id, this.Name, this.Description, this.DeviceTypeId, this.ProtocolAdapterId, this.ProtocolId, this.ProtocolInstanceId, this.InternalId, this.Approved, this.Deleted, this.ApprovalDate, this.LastUpdate, this.DiscoverDate, this.Status, this.ActiveIpAddress, this.LastSeenTime, this.ConnectionStatus, this.LastConnectionCheckTime, lastConnectionUpdateTime, this.ComplianceStatus, this.NewFirmwareAvailable, this.UnenrolledManually);
        }

        public SqDeviceEfDto WithComplianceStatus(int complianceStatus)
        {
            return new SqDeviceEfDto(this.Id, this.Name, this.Description, this.DeviceTypeId, this.ProtocolAdapterId, this.ProtocolId, this.ProtocolInstanceId, this.InternalId, this.Approved, this.Deleted, this.ApprovalDate, this.LastUpdate, this.DiscoverDate, this.Status, this.ActiveIpAddress, this.LastSeenTime, this.ConnectionStatus, this.LastConnectionCheckTime, this.LastConnectionUpdateTime, complianceStatus, this.NewFirmwareAvailable, this.UnenrolledManually);
        }

        public SqDeviceEfDto WithNewFirmwareAvailable(bool newFirmwareAvailable)
        {
            return new SqDeviceEfDto(this.Id, this.Name, this.Description, this.DeviceTypeId, this.ProtocolAdapterId, this.ProtocolId, this.ProtocolInstanceId, this.InternalId, this.Approved, this.Deleted, this.ApprovalDate, this.LastUpdate, this.DiscoverDate, this.Status, this.ActiveIpAddress, this.LastSeenTime, this.ConnectionStatus, this.LastConnectionCheckTime, this.LastConnectionUpdateTime, this.ComplianceStatus, newFirmwareAvailable, this.UnenrolledManually);
        }

        /// <summary>
        /// Last of the With methods. Any new column needs its own With method, plus an extra
        /// argument added to every With method above.
        /// </summary>
        public SqDeviceEfDto WithUnenrolledManually(bool unenrolledManually)
        {
            return new SqDeviceEfDto(this.Id, this.Name, this.Description, this.DeviceTypeId, this.ProtocolAdapterId, this.ProtocolId, this.ProtocolInstanceId, this.InternalId, this.Approved, this.Deleted, this.ApprovalDate, this.LastUpdate, this.DiscoverDate, this.Status, this.ActiveIpAddress, this.LastSeenTime, this.ConnectionStatus, this.LastConnectionCheckTime, this.LastConnectionUpdateTime, this.ComplianceStatus, this.NewFirmwareAvailable, unenrolledManually);
        }

        /// <summary>
        /// Lists the 22 columns unaliased, in constructor order. IsNull uses this list, and a
        /// select built from it can be read back with Read. A new array is built on each call, so a
        /// caller may change it without affecting later calls.
        /// </summary>
        public static TableColumn[] GetColumns(TblDevices table)
        {
            return new TableColumn[]
            {
                table.Id, table.Name, table.Description, table.DeviceTypeId, table.ProtocolAdapterId, table.ProtocolId, table.ProtocolInstanceId, table.InternalId, table.Approved, table.Deleted, table.ApprovalDate, table.LastUpdate, table.DiscoverDate, table.Status, table.ActiveIpAddress, table.LastSeenTime, table.ConnectionStatus, table.LastConnectionCheckTime, table.LastConnectionUpdateTime, table.ComplianceStatus, table.NewFirmwareAvailable, table.UnenrolledManually
            };
        }

        /// <summary>
        /// Aliases each column as the prefix plus its name; prefix "dev_" turns Id into dev_Id.
        /// These are the names ReadWithPrefix and IsNullWithPrefix look up. Giving two tables the
        /// same prefix in one select produces clashing aliases.
        /// </summary>
        public static ExprAliasedColumn[] GetColumnsWithPrefix(TblDevices table, string prefix)
        {
            return new ExprAliasedColumn[]
            {
                table.Id.As(prefix + table.Id.ColumnName.Name), table.Name.As(prefix + table.Name.ColumnName.Name), table.Description.As(prefix + table.Description.ColumnName.Name), table.DeviceTypeId.As(prefix + table.DeviceTypeId.ColumnName.Name), table.ProtocolAdapterId.As(prefix + table.ProtocolAdapterId.ColumnName.Name), table.ProtocolId.As(prefix + table.ProtocolId.ColumnName.Name), table.ProtocolInstanceId.As(prefix + table.ProtocolInstanceId.ColumnName.Name), table.InternalId.As(prefix + table.InternalId.ColumnName.Name), table.Approved.As(prefix + table.Approved.ColumnName.Name), table.Deleted.As(prefix + table.Deleted.ColumnName.Name), table.ApprovalDate.As(prefix + table.ApprovalDate.ColumnName.Name), table.LastUpdate.As(prefix + table.LastUpdate.ColumnName.Name), table.DiscoverDate.As(prefix + table.DiscoverDate.ColumnName.Name), table.Status.As(prefix + table.Status.ColumnName.Name), table.ActiveIpAddress.As(prefix + table.ActiveIpAddress.ColumnName.Name), table.LastSeenTime.As(prefix + table.LastSeenTime.ColumnName.Name), table.ConnectionStatus.As(prefix + table.ConnectionStatus.ColumnName.Name), table.LastConnectionCheckTime.As(prefix + table.LastConnectionCheckTime.ColumnName.Name), table.LastConnectionUpdateTime.As(prefix + table.LastConnectionUpdateTime.ColumnName.Name), table.ComplianceStatus.As(prefix + table.ComplianceStatus.ColumnName.Name), table.NewFirmwareAvailable.As(prefix + table.NewFirmwareAvailable.ColumnName.Name), table.UnenrolledManually.As(prefix + table.UnenrolledManually.ColumnName.Name)
            };
        }

        /// <summary>
        /// Returns true only when every one of the 22 columns is DB null in this row; the first
        /// column that holds a value makes it return false at once. Because all columns are
        /// checked, not just Id, a row with a null Id but some other value still counts as not
        /// null.
        /// </summary>
        public static bool IsNull(ISqDataRecordReader record, TblDevices table)
        {
            foreach (var column in GetColumns(table))
            {
                // Looks up by the bare column name, so the record must contain these columns
                // unaliased. For a prefixed select, use IsNullWithPrefix instead.
                if (!record.IsDBNull(column.ColumnName.Name))
                {
                    return false;
                }
            }

            // Reached only after all 22 columns were found null.
            return true;
        }

        /// <summary>
        /// Makes the same all-columns check as IsNull, but over the aliased names from
        /// GetColumnsWithPrefix. The prefix must equal the one used when selecting, or the lookups
        /// name columns the record does not have.
        /// </summary>
        public static bool IsNullWithPrefix(ISqDataRecordReader record, TblDevices table, string prefix)
        {
            foreach (var column in GetColumnsWithPrefix(table, prefix))
            {
                // Alias.Name is the prefixed name, such as dev_Status, not the table's own column
                // name.
                if (!record.IsDBNull(column.Alias.Name))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Pairs every table column, Id included, with the record property of the same name, and
        /// returns the setter's next step. Any column missing from this chain is not written by
        /// this mapping.
        /// </summary>
        public static IRecordSetterNext GetMapping(IDataMapSetter<TblDevices, SqDeviceEfDto> s)
        {
            return s
                .Set(s.Target.Id, s.Source.Id)
                .Set(s.Target.Name, s.Source.Name)
                .Set(s.Target.Description, s.Source.Description)
                .Set(s.Target.DeviceTypeId, s.Source.DeviceTypeId)
                .Set(s.Target.ProtocolAdapterId, s.Source.ProtocolAdapterId)
                .Set(s.Target.ProtocolId, s.Source.ProtocolId)
                .Set(s.Target.ProtocolInstanceId, s.Source.ProtocolInstanceId)
                .Set(s.Target.InternalId, s.Source.InternalId)
                .Set(s.Target.Approved, s.Source.Approved)
                .Set(s.Target.Deleted, s.Source.Deleted)
                .Set(s.Target.ApprovalDate, s.Source.ApprovalDate)
                .Set(s.Target.LastUpdate, s.Source.LastUpdate)
                .Set(s.Target.DiscoverDate, s.Source.DiscoverDate)
                .Set(s.Target.Status, s.Source.Status)
                .Set(s.Target.ActiveIpAddress, s.Source.ActiveIpAddress)
                .Set(s.Target.LastSeenTime, s.Source.LastSeenTime)
                .Set(s.Target.ConnectionStatus, s.Source.ConnectionStatus)
                .Set(s.Target.LastConnectionCheckTime, s.Source.LastConnectionCheckTime)
                .Set(s.Target.LastConnectionUpdateTime, s.Source.LastConnectionUpdateTime)
                .Set(s.Target.ComplianceStatus, s.Source.ComplianceStatus)
                .Set(s.Target.NewFirmwareAvailable, s.Source.NewFirmwareAvailable)
                .Set(s.Target.UnenrolledManually, s.Source.UnenrolledManually);
        }

        /// <summary>
        /// Maps only Id, the value that picks the row. Together with GetUpdateMapping it covers the
        /// same 22 columns as GetMapping.
        /// </summary>
        public static IRecordSetterNext GetUpdateKeyMapping(IDataMapSetter<TblDevices, SqDeviceEfDto> s)
        {
            return s
                .Set(s.Target.Id, s.Source.Id);
        }

        /// <summary>
        /// Maps the other 21 columns and leaves Id out, so an update keyed through
        /// GetUpdateKeyMapping does not also write the key. A column added to GetMapping must also
        /// be added here, or updates will skip it.
        /// </summary>
        public static IRecordSetterNext GetUpdateMapping(IDataMapSetter<TblDevices, SqDeviceEfDto> s)
        {
            // DiscoverDate, the approval values and the connection times are all written back too.
            // An update from a record read earlier overwrites whatever those columns hold by then.
            return s
                .Set(s.Target.Name, s.Source.Name)
                .Set(s.Target.Description, s.Source.Description)
                .Set(s.Target.DeviceTypeId, s.Source.DeviceTypeId)
                .Set(s.Target.ProtocolAdapterId, s.Source.ProtocolAdapterId)
                .Set(s.Target.ProtocolId, s.Source.ProtocolId)
                .Set(s.Target.ProtocolInstanceId, s.Source.ProtocolInstanceId)
                .Set(s.Target.InternalId, s.Source.InternalId)
                .Set(s.Target.Approved, s.Source.Approved)
                .Set(s.Target.Deleted, s.Source.Deleted)
                .Set(s.Target.ApprovalDate, s.Source.ApprovalDate)
                .Set(s.Target.LastUpdate, s.Source.LastUpdate)
                .Set(s.Target.DiscoverDate, s.Source.DiscoverDate)
                .Set(s.Target.Status, s.Source.Status)
                .Set(s.Target.ActiveIpAddress, s.Source.ActiveIpAddress)
                .Set(s.Target.LastSeenTime, s.Source.LastSeenTime)
                .Set(s.Target.ConnectionStatus, s.Source.ConnectionStatus)
                .Set(s.Target.LastConnectionCheckTime, s.Source.LastConnectionCheckTime)
                .Set(s.Target.LastConnectionUpdateTime, s.Source.LastConnectionUpdateTime)
                .Set(s.Target.ComplianceStatus, s.Source.ComplianceStatus)
                .Set(s.Target.NewFirmwareAvailable, s.Source.NewFirmwareAvailable)
                .Set(s.Target.UnenrolledManually, s.Source.UnenrolledManually);
        }
    }
}
