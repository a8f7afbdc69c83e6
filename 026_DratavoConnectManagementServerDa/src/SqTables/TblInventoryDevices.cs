/*
 * Maps dbo.InventoryDevices, one row per inventoried device, holding its IP, MAC address, host
 * name, manufacturer, model, name and description. The first-seen, last-seen, last-updated and
 * first-time-at-this-IP timestamps are all nullable, so a row can exist before any of them is
 * known. ProtocolAdapterId and DeviceId can optionally link the row to an adapter and to a device
 * record. TblInventoryReportDevices rows link back here to tie devices to reports.
 */
using SqExpress;
using System.Data.Common;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblInventoryDevices : TableBase
    {
        public TblInventoryDevices(): this(Alias.Auto)
        {
        }
        public TblInventoryDevices(Alias alias): base("dbo", "InventoryDevices", alias)
        {
            this.Id = base.CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            this.Ip = base.CreateNullableStringColumn("Ip", 256, true, false, default);
            this.MacAddress = base.CreateNullableStringColumn("MacAddress", 256, true, false, default);
            this.Manufacturer = base.CreateNullableStringColumn("Manufacturer", 256, true, false, default);
            this.ProtocolAdapterId = base.CreateNullableInt32Column("ProtocolAdapterId", ColumnMeta.ForeignKey<TblProtocolAdapters>(t => t.Id));
            this.HostName = base.CreateNullableStringColumn("HostName", 256, true, false, default);
            this.Model = base.CreateNullableStringColumn("Model", 256, true, false, default);
            // DeviceId is nullable, so an inventory row does not have to match a device row, and
            // unlike ProtocolAdapterId it is not indexed below.
            this.DeviceId = base.CreateNullableInt32Column("DeviceId", ColumnMeta.ForeignKey<TblDevices>(t => t.Id));
            this.Description = base.CreateNullableStringColumn("Description", 1024, true, false, default);
            this.DeviceName = base.CreateNullableStringColumn("DeviceName", 256, true, false, default);
            this.LastUpdatedTime = base.CreateNullableDateTimeOffsetColumn("LastUpdatedTime");
            this.LastSeenTime = base.CreateNullableDateTimeOffsetColumn("LastSeenTime");
            this.FirstSeenTime = base.CreateNullableDateTimeOffsetColumn("FirstSeenTime");
            this.FirstTimeAtThisIP = base.CreateNullableDateTimeOffsetColumn("FirstTimeAtThisIP");
            // ManagedIn is the only non-nullable column besides Id, and it defaults to 0 when an
            // insert omits it.
            this.ManagedIn = base.CreateInt32Column("ManagedIn", ColumnMeta.DefaultValue(0));
            // Eleven single-column indexes follow, one for each column except Id, DeviceId,
            // Description and ManagedIn. Each one speeds filtering or sorting on its column but
            // adds work to every insert and update.
            base.AddIndex(DeviceName);
            base.AddIndex(FirstSeenTime);
            base.AddIndex(FirstTimeAtThisIP);
            base.AddIndex(HostName);
            base.AddIndex(Ip);
            base.AddIndex(LastSeenTime);
            base.AddIndex(LastUpdatedTime);
            base.AddIndex(MacAddress);
            base.AddIndex(Manufacturer);
            base.AddIndex(Model);
            base.AddIndex(ProtocolAdapterId);
        }
        public Int32TableColumn Id { get; }
        public NullableStringTableColumn Ip { get; }
        public NullableStringTableColumn MacAddress { get; }
        public NullableStringTableColumn Manufacturer { get; }
        public NullableInt32TableColumn ProtocolAdapterId { get; }
        public NullableStringTableColumn HostName { get; }
        public NullableStringTableColumn Model { get; }
        public NullableInt32TableColumn DeviceId { get; }
        public NullableStringTableColumn Description { get; }
        public NullableStringTableColumn DeviceName { get; }
        public NullableDateTimeOffsetTableColumn LastUpdatedTime { get; }
        public NullableDateTimeOffsetTableColumn LastSeenTime { get; }
        public NullableDateTimeOffsetTableColumn FirstSeenTime { get; }
        public NullableDateTimeOffsetTableColumn FirstTimeAtThisIP { get; }
        public Int32TableColumn ManagedIn { get; }
    }
}
