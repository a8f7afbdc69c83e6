/*
 * SqExpress table definition for dbo.DeviceStateHistory, one row per recorded device state with
 * its device, device type and timestamp.
 */
using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.HistoricalData.SqTables
{
    public class TblDeviceStateHistory : TableBase
    {
        public TblDeviceStateHistory() : this(Alias.Auto)
        { }

        public TblDeviceStateHistory(Alias alias) : base("dbo", "DeviceStateHistory", alias)
        {
            // A 64-bit identity key, referenced as HistoryId by DeviceStateHistoryValues.
            Id = CreateInt64Column("Id", ColumnMeta.PrimaryKey().Identity());
            DeviceId = CreateInt32Column("DeviceId");
            TimeStamp = CreateDateTimeOffsetColumn("TimeStamp");
            DeviceTypeId = CreateInt32Column("DeviceTypeId");
            
            // These indexes serve lookups by device, by device over a time range, and by time
            // alone.
            AddIndex(DeviceId);
            AddIndex(DeviceId, TimeStamp);
            AddIndex(TimeStamp);
        }

        public Int64TableColumn Id { get; }
        public Int32TableColumn DeviceId { get; }
        public DateTimeOffsetTableColumn TimeStamp { get; }
        public Int32TableColumn DeviceTypeId { get; }
    }
}
