/*
 * Maps dbo.CanvasDeviceGroups for SqExpress, a link table whose rows each pair one TblCanvas row
 * with one TblDeviceGroups row through non-null foreign keys.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    using SqExpress;

    public class TblCanvasDeviceGroups : TableBase
    {
        public TblCanvasDeviceGroups() : this(Alias.Auto)
        {
        }

        public TblCanvasDeviceGroups(Alias alias) : base("dbo", "CanvasDeviceGroups", alias)
        {
            // The primary key is the identity Id rather than the pair, and each foreign key column
            // gets its own index so lookups work from either side.
            this.Id = this.CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            this.CanvasId = this.CreateInt32Column("CanvasId", ColumnMeta.ForeignKey<TblCanvas>(t => t.Id));
            this.DeviceGroupId = this.CreateInt32Column("DeviceGroupId", ColumnMeta.ForeignKey<TblDeviceGroups>(t => t.Id));

            this.AddIndex(this.CanvasId);
            this.AddIndex(this.DeviceGroupId);
        }

        public Int32TableColumn Id { get; }

        public Int32TableColumn CanvasId { get; }

        public Int32TableColumn DeviceGroupId { get; }
    }
}
