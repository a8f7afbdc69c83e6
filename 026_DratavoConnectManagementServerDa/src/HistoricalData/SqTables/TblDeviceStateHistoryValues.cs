/*
 * SqExpress table definition for dbo.DeviceStateHistoryValues, storing each property value of a
 * history entry as text of up to 4000 characters.
 */
using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.HistoricalData.SqTables
{
    public class TblDeviceStateHistoryValues : TableBase
    {
        public TblDeviceStateHistoryValues() : this(Alias.Auto)
        { }

        public TblDeviceStateHistoryValues(Alias alias) : base("dbo", "DeviceStateHistoryValues", alias)
        {
            // HistoryId and PropertyId together form the primary key, so a history entry holds at
            // most one value per property; each column also references its parent table's Id.
            HistoryId = CreateInt64Column("HistoryId", ColumnMeta.PrimaryKey().ForeignKey<TblDeviceStateHistory>(t => t.Id));
            PropertyId = CreateInt32Column("PropertyId", ColumnMeta.PrimaryKey().ForeignKey<TblDeviceStateHistoryProperties>(t => t.Id));
            Value = CreateStringColumn("Value", 4000, true);
        }

        public Int64TableColumn HistoryId { get; }
        public Int32TableColumn PropertyId { get; }
        public StringTableColumn Value { get; }
    }
}
