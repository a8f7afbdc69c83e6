/*
 * Maps dbo.FirmwareFileToModels, where each row ties a firmware file to a model given as free text
 * rather than by key. Several rows for one file list the models it applies to.
 */
using SqExpress;
using System.Data.Common;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblFirmwareFileToModels : TableBase
    {
        public TblFirmwareFileToModels(): this(Alias.Auto)
        {
        }
        public TblFirmwareFileToModels(Alias alias): base("dbo", "FirmwareFileToModels", alias)
        {
            this.Id = base.CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            this.FirmwareFileId = base.CreateInt32Column("FirmwareFileId", ColumnMeta.ForeignKey<TblFirmwareFiles>(t => t.Id));
            // Model passes no size, unlike the capped strings in TblFirmwareFiles, and it is not
            // indexed; only FirmwareFileId is.
            this.Model = base.CreateNullableStringColumn("Model", default, true, false, default);
            base.AddIndex(FirmwareFileId);
        }
        public Int32TableColumn Id { get; }
        public Int32TableColumn FirmwareFileId { get; }
        public NullableStringTableColumn Model { get; }
    }
}
