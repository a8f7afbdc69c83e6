/*
 * SqExpress table definition for dbo.DeviceStateHistoryProperties, a list of property names whose
 * identity ids the values table references.
 */
using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.HistoricalData.SqTables
{
    public class TblDeviceStateHistoryProperties : TableBase
    {
        public TblDeviceStateHistoryProperties() : this(Alias.Auto)
        { }

        public TblDeviceStateHistoryProperties(Alias alias) : base("dbo", "DeviceStateHistoryProperties", alias)
        {
            Id = CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            // Property names hold up to 256 characters.
            Name = CreateStringColumn("Name", 256, true);
        }

        public Int32TableColumn Id { get; }
        public StringTableColumn Name { get; }
    }
}
