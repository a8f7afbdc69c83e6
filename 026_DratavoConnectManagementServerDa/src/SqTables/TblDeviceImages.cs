/*
 * Maps the DeviceImages table in the dbo schema for SqExpress queries. The alias constructor
 * creates the columns, and the parameterless one delegates to it with an automatic alias, so every
 * instance exposes the same column set.
 */
using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    /// <summary>
    /// Image bytes are stored inline in Content.
    /// </summary>
    public class TblDeviceImages : TableBase
    {
        public TblDeviceImages() : this(Alias.Auto)
        {
        }

        public TblDeviceImages(Alias alias) : base("dbo", "DeviceImages", alias)
        {
            Id = CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            // Capped at 150 characters, so longer names fail on insert.
            Name = CreateNullableStringColumn("Name", 150);
            Content = CreateNullableByteArrayColumn("Content");
            ContentId = CreateNullableStringColumn("ContentId");
            ContentType = CreateNullableStringColumn("ContentType");
            // Nullable and declared without a foreign key, so the database does not check that the
            // referenced device type exists.
            DeviceTypeId = CreateNullableInt32Column("DeviceTypeId");
            // Rows inserted without a value get 0.
            DisplayedOn = CreateInt32Column("DisplayedOn", ColumnMeta.DefaultValue(0));
        }

        public Int32TableColumn Id { get; }

        public NullableStringTableColumn Name { get; }

        public NullableByteArrayTableColumn Content { get; }

        public NullableStringTableColumn ContentId { get; }

        public NullableStringTableColumn ContentType { get; }

        public NullableInt32TableColumn DeviceTypeId { get; }

        public Int32TableColumn DisplayedOn { get; }
    }
}
