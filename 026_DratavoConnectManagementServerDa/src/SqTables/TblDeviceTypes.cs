/*
 * Maps the dbo.DeviceTypes table so SqExpress queries and DDL can refer to its columns. The
 * constructor creates each column with its type, nullability and defaults, and the read-only
 * properties expose them for building queries. Other tables in this set, such as Devices and
 * DeviceTypeInGroupMappings, point their DeviceTypeId foreign keys at this table's Id.
 */
using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblDeviceTypes : TableBase
    {
        /// <summary>
        /// Chains with Alias.Auto; use the alias overload when the table appears twice in one
        /// query, such as joining a type to its parent through ParentId.
        /// </summary>
        public TblDeviceTypes() : this(Alias.Auto)
        {
        }

        public TblDeviceTypes(Alias alias) : base("dbo", "DeviceTypes", alias)
        {
            // Id is an identity key, so the database assigns it and inserts leave it out.
            Id = CreateInt32Column(nameof(Id), ColumnMeta.PrimaryKey().Identity());
            // A null length with true gives unbounded Unicode text that may also be null; the
            // other nullable string columns here follow the same pattern.
            InternalId = CreateNullableStringColumn(nameof(InternalId), null, true);
            Name = CreateNullableStringColumn(nameof(Name), null, true);
            // IsAbstract has no default value, so every insert must supply it.
            IsAbstract = CreateBooleanColumn(nameof(IsAbstract));
            DeviceProfile = CreateNullableStringColumn(nameof(DeviceProfile), null, true);
            // ParentId refers back to this table, so device types form a tree, and a null value
            // marks a root type.
            ParentId = CreateNullableInt32Column(nameof(ParentId), ColumnMeta.ForeignKey<TblDeviceTypes>(t => t.Id));
            // Deactivated and DeactivatedByUser default to false, so new rows start active unless
            // set otherwise.
            Deactivated = CreateBooleanColumn(nameof(Deactivated), ColumnMeta.DefaultValue(false));
            StoredPropertyJsonProfile = CreateNullableStringColumn(nameof(StoredPropertyJsonProfile), null, true);
            RemoteControlCapability = CreateInt32Column(nameof(RemoteControlCapability), ColumnMeta.DefaultValue(0));
            RemoteControlTemplate = CreateNullableStringColumn(nameof(RemoteControlTemplate), null, true);
            DeactivatedByUser = CreateBooleanColumn(nameof(DeactivatedByUser), ColumnMeta.DefaultValue(false));
            // CredentialType and RemoteControlCapability default to 0 when an insert omits them.
            CredentialType = CreateInt32Column(nameof(CredentialType), ColumnMeta.DefaultValue(0));
        }

        public Int32TableColumn Id { get; }
        public NullableStringTableColumn InternalId { get; }
        public NullableStringTableColumn Name { get; }
        public BooleanTableColumn IsAbstract { get; }
        public NullableStringTableColumn DeviceProfile { get; }
        public NullableInt32TableColumn ParentId { get; }
        public BooleanTableColumn Deactivated { get; }
        public NullableStringTableColumn StoredPropertyJsonProfile { get; }
        public Int32TableColumn RemoteControlCapability { get; }
        public NullableStringTableColumn RemoteControlTemplate { get; }
        public BooleanTableColumn DeactivatedByUser { get; }
        public Int32TableColumn CredentialType { get; }
    }
}
