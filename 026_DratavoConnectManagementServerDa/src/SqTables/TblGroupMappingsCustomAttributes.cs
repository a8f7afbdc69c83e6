/*
 * Maps dbo.GroupMappingsCustomAttributes, which holds attribute id and value pairs attached to one
 * property-based group mapping row through MappingId. StoredPropertyId may point at a
 * TblStoredProperties row, and because it is nullable an attribute does not have to reference one.
 */
using SqExpress;
using System.Data.Common;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblGroupMappingsCustomAttributes : TableBase
    {
        public TblGroupMappingsCustomAttributes(): this(Alias.Auto)
        {
        }
        public TblGroupMappingsCustomAttributes(Alias alias): base("dbo", "GroupMappingsCustomAttributes", alias)
        {
            this.Id = base.CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            this.AttributeId = base.CreateNullableStringColumn("AttributeId", 256, true, false, default);
            // AttributeValue passes no size, so it is not bound by the 256-character cap that
            // applies to AttributeId.
            this.AttributeValue = base.CreateNullableStringColumn("AttributeValue", default, true, false, default);
            this.MappingId = base.CreateInt32Column("MappingId", ColumnMeta.ForeignKey<TblPropertyBasedGroupMapings>(t => t.Id));
            this.StoredPropertyId = base.CreateNullableInt32Column("StoredPropertyId", ColumnMeta.ForeignKey<TblStoredProperties>(t => t.Id));
            // Only AttributeId is indexed; the foreign key columns MappingId and StoredPropertyId
            // get no index here.
            base.AddIndex(AttributeId);
        }
        public Int32TableColumn Id { get; }
        public NullableStringTableColumn AttributeId { get; }
        public NullableStringTableColumn AttributeValue { get; }
        public Int32TableColumn MappingId { get; }
        public NullableInt32TableColumn StoredPropertyId { get; }
    }
}
