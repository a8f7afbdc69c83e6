/*
 * Maps the dbo.FirmwareFileToDeviceTypes link table for SqExpress queries. Each row pairs one
 * firmware file with one device type, so a file can be tied to many device types and the reverse.
 */
using SqExpress;
using System.Data.Common;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblFirmwareFileToDeviceTypes : TableBase
    {
        public TblFirmwareFileToDeviceTypes(): this(Alias.Auto)
        {
        }
        public TblFirmwareFileToDeviceTypes(Alias alias): base("dbo", "FirmwareFileToDeviceTypes", alias)
        {
            this.Id = base.CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            this.FirmwareFileId = base.CreateInt32Column("FirmwareFileId", ColumnMeta.ForeignKey<TblFirmwareFiles>(t => t.Id));
            this.DeviceTypeId = base.CreateInt32Column("DeviceTypeId", ColumnMeta.ForeignKey<TblDeviceTypes>(t => t.Id));
            // Each foreign key gets its own index, so lookups from either side of the link do not
            // need a full table scan.
            base.AddIndex(DeviceTypeId);
            base.AddIndex(FirmwareFileId);
        }
        public Int32TableColumn Id { get; }
        public Int32TableColumn FirmwareFileId { get; }
        public Int32TableColumn DeviceTypeId { get; }
    }
}
