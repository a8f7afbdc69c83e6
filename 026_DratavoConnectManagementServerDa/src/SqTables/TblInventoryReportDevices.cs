/*
 * Maps dbo.InventoryReportDevices, the link between an inventory report and an inventory device.
 * It records when the device was first and last seen in that report, along with a Seen flag.
 */
using SqExpress;
using System.Data.Common;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblInventoryReportDevices : TableBase
    {
        public TblInventoryReportDevices(): this(Alias.Auto)
        {
        }
        public TblInventoryReportDevices(Alias alias): base("dbo", "InventoryReportDevices", alias)
        {
            this.Id = base.CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            this.InventoryReportId = base.CreateInt32Column("InventoryReportId", ColumnMeta.ForeignKey<TblInventoryReports>(t => t.Id));
            this.InventoryDeviceId = base.CreateInt32Column("InventoryDeviceId", ColumnMeta.ForeignKey<TblInventoryDevices>(t => t.Id));
            this.LastTimeAtThisReport = base.CreateNullableDateTimeOffsetColumn("LastTimeAtThisReport");
            this.FirstTimeAtThisReport = base.CreateNullableDateTimeOffsetColumn("FirstTimeAtThisReport");
            // Seen has no default, so every insert must supply it.
            this.Seen = base.CreateBooleanColumn("Seen");
            base.AddIndex(FirstTimeAtThisReport);
            base.AddIndex(InventoryDeviceId);
            base.AddIndex(InventoryReportId);
            base.AddIndex(LastTimeAtThisReport);
            // The composite index leads with Seen, so a query that filters on Seen, for example
            // Seen = 1, can then scan a range of LastTimeAtThisReport within it. The single-column
            // index on LastTimeAtThisReport above serves queries that do not filter on Seen.
            base.AddIndex(Seen, LastTimeAtThisReport);
        }
        public Int32TableColumn Id { get; }
        public Int32TableColumn InventoryReportId { get; }
        public Int32TableColumn InventoryDeviceId { get; }
        public NullableDateTimeOffsetTableColumn LastTimeAtThisReport { get; }
        public NullableDateTimeOffsetTableColumn FirstTimeAtThisReport { get; }
        public BooleanTableColumn Seen { get; }
    }
}
