/*
 * Maps dbo.Canvas for SqExpress: the constructor creates every column and one index on TableBase,
 * and read-only properties expose each column for queries. The parameterless constructor delegates
 * with Alias.Auto; the other takes an explicit alias so the table can be joined to itself. Id is
 * an identity key assigned on insert.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    using SqExpress;

    public class TblCanvas : TableBase
    {
        public TblCanvas() : this(Alias.Auto)
        {
        }

        public TblCanvas(Alias alias) : base("dbo", "Canvas", alias)
        {
            this.Id = this.CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            // The string columns here pass null as the size, so none has a length cap, and all of
            // them are nullable.
            this.Name = this.CreateNullableStringColumn("Name", null, true, false, null);
            this.Description = this.CreateNullableStringColumn("Description", null, true, false, null);
            // DeviceTypeId is nullable and indexed below, but no foreign key is declared, so
            // lookups by device type use the index without a constraint.
            this.DeviceTypeId = this.CreateNullableInt32Column("DeviceTypeId");
            this.JsonBlob = this.CreateNullableStringColumn("JsonBlob", null, true, false, null);
            // CreatedDate and ModifiedDate are non-null with no default, so every insert must
            // supply both.
            this.CreatedDate = this.CreateDateTimeOffsetColumn("CreatedDate");
            this.ModifiedDate = this.CreateDateTimeOffsetColumn("ModifiedDate");
            this.CreatedByUserId = this.CreateNullableInt32Column("CreatedByUserId");
            this.UniqueId = this.CreateNullableStringColumn("UniqueId", null, true, false, null);
            this.ModelNamesString = this.CreateNullableStringColumn("ModelNamesString", null, true, false, null);
            // Hidden defaults to false and CanvasType to 0, so inserts may omit them.
            this.Hidden = this.CreateBooleanColumn("Hidden", ColumnMeta.DefaultValue(false));
            this.CanvasType = this.CreateInt32Column("CanvasType", ColumnMeta.DefaultValue(0));
            this.Thumbnail = this.CreateNullableStringColumn("Thumbnail", null, true, false, null);
            
            this.AddIndex(this.DeviceTypeId);
        }

        public Int32TableColumn Id { get; }

        public NullableStringTableColumn Name { get; }

        public NullableStringTableColumn Description { get; }

        public NullableInt32TableColumn DeviceTypeId { get; }

        public NullableStringTableColumn JsonBlob { get; }

        public DateTimeOffsetTableColumn CreatedDate { get; }

        public DateTimeOffsetTableColumn ModifiedDate { get; }

        public NullableInt32TableColumn CreatedByUserId { get; }

        public NullableStringTableColumn UniqueId { get; }
        
        public BooleanTableColumn Hidden { get; }

        public NullableStringTableColumn ModelNamesString { get; }
        
        public Int32TableColumn CanvasType { get; }
        
        public NullableStringTableColumn Thumbnail { get; }
    }
}
