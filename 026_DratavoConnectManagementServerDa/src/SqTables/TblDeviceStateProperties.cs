/*
 * Maps the dbo.DeviceStateProperties table for SqExpress queries as an integer primary key and a
 * 256-character Unicode name.
 */
using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblDeviceStateProperties : TableBase
    {
        public TblDeviceStateProperties() : this(Alias.Auto)
        {
        }

        public TblDeviceStateProperties(Alias alias) : base("dbo", "DeviceStateProperties", alias)
        {
            // Id is not an identity column, so every insert must supply its own key value.
            Id = CreateInt32Column(nameof(Id), ColumnMeta.PrimaryKey());
            Name = CreateStringColumn(nameof(Name), 256, true);
        }

        public Int32TableColumn Id { get; }
        public StringTableColumn Name { get; }
    }
}
