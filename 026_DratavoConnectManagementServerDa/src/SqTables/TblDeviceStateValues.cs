/*
 * Maps dbo.DeviceStateValues, where each row holds one string value for a device and a property
 * from TblDeviceStateProperties.
 */
using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblDeviceStateValues : TableBase
    {
        public TblDeviceStateValues() : this(Alias.Auto)
        {
        }

        public TblDeviceStateValues(Alias alias) : base("dbo", "DeviceStateValues", alias)
        {
            Id = CreateInt32Column(nameof(Id), ColumnMeta.PrimaryKey().Identity());
            PropertyId = CreateInt32Column(nameof(PropertyId), ColumnMeta.ForeignKey<TblDeviceStateProperties>(t => t.Id));
            // DeviceId carries no foreign key, so the database does not check it against any
            // device table.
            DeviceId = CreateInt32Column(nameof(DeviceId));
            Value = CreateStringColumn(nameof(Value), null, true);
            AddIndex(DeviceId);
            AddIndex(PropertyId);
            // The composite index serves lookups that filter on device and property together.
            AddIndex(DeviceId, PropertyId);
        }

        public Int32TableColumn Id { get; }
        public Int32TableColumn PropertyId { get; }
        public Int32TableColumn DeviceId { get; }
        public StringTableColumn Value { get; }
    }
}
