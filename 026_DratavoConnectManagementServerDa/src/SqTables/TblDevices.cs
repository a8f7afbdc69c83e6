/*
 * Maps dbo.Devices, the table that TblDeviceToCertificates and TblDeviceStatusFlagHistories-style
 * rows point at by device id. Each row links a device to a required protocol definition and to an
 * optional device type, protocol adapter and protocol instance, and holds approval, deletion,
 * discovery, connection, firmware and compliance state. The SqModel attributes mark which columns
 * SqExpress code generation gathers into the SqDeviceEfDto model, so adding or removing an
 * attribute changes that generated type.
 */
using SqExpress;
using SqExpress.Syntax.Value;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblDevices : TableBase
    {
        /// <summary>
        /// The parameterless constructor takes an automatic alias; pass an explicit Alias to use
        /// the table more than once in one query, as in a self join.
        /// </summary>
        public TblDevices() : this(Alias.Auto)
        {
        }

        public TblDevices(Alias alias) : base("dbo", "Devices", alias)
        {
            // Id is not an identity column, so every insert supplies the device id itself.
            Id = CreateInt32Column(nameof(Id), ColumnMeta.PrimaryKey());
            Name = CreateNullableStringColumn(nameof(Name), 150, true);
            Description = CreateNullableStringColumn(nameof(Description), null, true);
            DeviceTypeId = CreateNullableInt32Column(nameof(DeviceTypeId), ColumnMeta.ForeignKey<TblDeviceTypes>(t => t.Id));
            ProtocolAdapterId = CreateNullableInt32Column(nameof(ProtocolAdapterId), ColumnMeta.ForeignKey<TblProtocolAdapters>(t => t.Id));
            // ProtocolId is the one required foreign key; the type, adapter and instance links are
            // all nullable.
            ProtocolId = CreateInt32Column(nameof(ProtocolId), ColumnMeta.ForeignKey<TblProtocolDefinitions>(t => t.Id));
            ProtocolInstanceId = CreateNullableInt32Column(nameof(ProtocolInstanceId), ColumnMeta.ForeignKey<TblProtocolInstances>(t => t.Id));
            InternalId = CreateNullableStringColumn(nameof(InternalId), 100, true);
            // Approved, Deleted, DiscoverDate, Status and ConnectionStatus are non-nullable and
            // get no default, so inserts must give them values.
            Approved = CreateBooleanColumn(nameof(Approved), null);
            Deleted = CreateBooleanColumn(nameof(Deleted), null);
            ApprovalDate = CreateNullableDateTimeOffsetColumn(nameof(ApprovalDate), null);
            LastUpdate = CreateNullableDateTimeOffsetColumn(nameof(LastUpdate), null);
            DiscoverDate = CreateDateTimeOffsetColumn(nameof(DiscoverDate), null);
            Status = CreateInt32Column(nameof(Status), null);
            Fingerprint = CreateNullableStringColumn(nameof(Fingerprint), 256, true);
            ActiveIpAddress = CreateNullableStringColumn(nameof(ActiveIpAddress), 50, true);
            LastSeenTime = CreateNullableDateTimeOffsetColumn(nameof(LastSeenTime), null);
            ConnectionStatus = CreateInt32Column(nameof(ConnectionStatus), null);
            LastConnectionCheckTime = CreateNullableDateTimeOffsetColumn(nameof(LastConnectionCheckTime), null);
            LastConnectionUpdateTime = CreateNullableDateTimeOffsetColumn(nameof(LastConnectionUpdateTime), null);
            // RemoteControlPaId is a plain nullable integer with no foreign key, so the database
            // does not check what it refers to.
            RemoteControlPaId = CreateNullableInt32Column(nameof(RemoteControlPaId));
            // ComplianceStatus falls back to 0 when an insert leaves it out.
            ComplianceStatus = CreateInt32Column(nameof(ComplianceStatus), ColumnMeta.DefaultValue(0));
            // UnsafeValue puts this text into the DDL verbatim as a SQL Server expression
            // converting 0 to bit, so the column defaults to false.
            NewFirmwareAvailable = CreateBooleanColumn(nameof(NewFirmwareAvailable), ColumnMeta.DefaultValue(SqQueryBuilder.UnsafeValue("(CONVERT([bit],(0)))")));
            // Connect's Devices table also records a manual unenrolment (Device.UnenrolledManually, SqDeviceEfDto).
            UnenrolledManually = CreateBooleanColumn(nameof(UnenrolledManually), ColumnMeta.DefaultValue(false));
            // Every foreign key column and InternalId gets its own single-column index, supporting
            // filters on any one of them.
            AddIndex(DeviceTypeId);
            AddIndex(InternalId);
            AddIndex(ProtocolAdapterId);
            AddIndex(ProtocolId);
            AddIndex(ProtocolInstanceId);
        }

        /// <summary>
        /// Each column carrying this attribute becomes a property of the generated SqDeviceEfDto
        /// model; a column without it is left out of that model.
        /// </summary>
        [SqModel("SqDeviceEfDto")]
        public Int32TableColumn Id { get; }
        [SqModel("SqDeviceEfDto")]
        public NullableStringTableColumn Name { get; }
        [SqModel("SqDeviceEfDto")]
        public NullableStringTableColumn Description { get; }
        [SqModel("SqDeviceEfDto")]
        public NullableInt32TableColumn DeviceTypeId { get; }
        [SqModel("SqDeviceEfDto")]
        public NullableInt32TableColumn ProtocolAdapterId { get; }
        [SqModel("SqDeviceEfDto")]
        public Int32TableColumn ProtocolId { get; }
        [SqModel("SqDeviceEfDto")]
        public NullableInt32TableColumn ProtocolInstanceId { get; }
        [SqModel("SqDeviceEfDto")]
        public NullableStringTableColumn InternalId { get; }
        [SqModel("SqDeviceEfDto")]
        public BooleanTableColumn Approved { get; }
        [SqModel("SqDeviceEfDto")]
        public BooleanTableColumn Deleted { get; }
        [SqModel("SqDeviceEfDto")]
        public NullableDateTimeOffsetTableColumn ApprovalDate { get; }
        [SqModel("SqDeviceEfDto")]
        public NullableDateTimeOffsetTableColumn LastUpdate { get; }
        [SqModel("SqDeviceEfDto")]
        public DateTimeOffsetTableColumn DiscoverDate { get; }
        [SqModel("SqDeviceEfDto")]
        public Int32TableColumn Status { get; }
        /// <summary>
        /// Fingerprint has no SqModel attribute, so reads through SqDeviceEfDto do not include it.
        /// </summary>
        public NullableStringTableColumn Fingerprint { get; }
        [SqModel("SqDeviceEfDto")]
        public NullableStringTableColumn ActiveIpAddress { get; }
        [SqModel("SqDeviceEfDto")]
        public NullableDateTimeOffsetTableColumn LastSeenTime { get; }
        [SqModel("SqDeviceEfDto")]
        public Int32TableColumn ConnectionStatus { get; }
        [SqModel("SqDeviceEfDto")]
        public NullableDateTimeOffsetTableColumn LastConnectionCheckTime { get; }
        [SqModel("SqDeviceEfDto")]
        public NullableDateTimeOffsetTableColumn LastConnectionUpdateTime { get; }
        /// <summary>
        /// RemoteControlPaId likewise lacks the attribute and stays out of SqDeviceEfDto.
        /// </summary>
        public NullableInt32TableColumn RemoteControlPaId { get; }
        [SqModel("SqDeviceEfDto")]
        public Int32TableColumn ComplianceStatus { get; }
        [SqModel("SqDeviceEfDto")]
        public BooleanTableColumn NewFirmwareAvailable { get; }
        [SqModel("SqDeviceEfDto")]
        public BooleanTableColumn UnenrolledManually { get; }
    }
}
