/*
 * Describes the dbo.FirmwareFiles table to SqExpress; the constructor builds each stored column
 * once and exposes it through a read-only property for use in queries. Rows hold a name, where the
 * file is kept, its byte size, version text, timestamps and a removal flag with an optional
 * removal date. A file can therefore be marked removed while its row stays in place. The
 * FirmwareFileId foreign keys in the link tables point at Id.
 */
using SqExpress;
using System;
using System.Data.Common;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblFirmwareFiles : TableBase
    {
        /// <summary>
        /// The parameterless constructor asks for an automatic alias, so two instances of this
        /// table in one query get distinct aliases.
        /// </summary>
        public TblFirmwareFiles(): this(Alias.Auto)
        {
        }
        public TblFirmwareFiles(Alias alias): base("dbo", "FirmwareFiles", alias)
        {
            this.Id = base.CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            this.Name = base.CreateNullableStringColumn("Name", 256, true, false, default);
            this.FileStoreLocation = base.CreateNullableStringColumn("FileStoreLocation", 512, true, false, default);
            this.Size = base.CreateInt64Column("Size");
            this.Version = base.CreateNullableStringColumn("Version", 256, true, false, default);
            this.LastModified = base.CreateDateTimeOffsetColumn("LastModified");
            this.RemovalDate = base.CreateNullableDateTimeOffsetColumn("RemovalDate");
            // The default is passed as raw SQL text that converts 0 to bit, so a row inserted
            // without IsRemoved starts as not removed.
            this.IsRemoved = base.CreateBooleanColumn("IsRemoved", ColumnMeta.DefaultValue(SqQueryBuilder.UnsafeValue("(CONVERT([bit],(0)))")));
            this.Extension = base.CreateNullableStringColumn("Extension", default, true, false, default);
            this.Description = base.CreateNullableStringColumn("Description", 450, true, false, default);
            this.Token = base.CreateNullableStringColumn("Token", default, true, false, default);
        }
        public Int32TableColumn Id { get; }
        public NullableStringTableColumn FileName { get; }
        public NullableStringTableColumn FileStoreLocation { get; }
        public Int64TableColumn Size { get; }
        public NullableStringTableColumn Version { get; }
        public DateTimeOffsetTableColumn UploadedDate { get; }
        public NullableDateTimeOffsetTableColumn ExpiryDate { get; }
        public NullableDateTimeOffsetTableColumn RemovalDate { get; }
        public NullableStringTableColumn Name { get; }
        public DateTimeOffsetTableColumn LastModified { get; }
        public BooleanTableColumn IsRemoved { get; }
        public NullableStringTableColumn Extension { get; }
        public NullableStringTableColumn Description { get; }
        public NullableStringTableColumn Token { get; }
    }
}
