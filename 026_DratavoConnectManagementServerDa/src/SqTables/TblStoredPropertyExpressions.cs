/*
 * Describes dbo.StoredPropertyExpressions for SqExpress, where each row holds an optional
 * expression string tied to a stored property row.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblStoredPropertyExpressions : global::SqExpress.TableBase
    {
        public TblStoredPropertyExpressions() : this(global::SqExpress.Alias.Auto)
        {
        }
        
        public TblStoredPropertyExpressions(global::SqExpress.Alias alias) : base(@"dbo", @"StoredPropertyExpressions", alias)
        {
            this.Id = base.CreateInt32Column(@"Id", global::SqExpress.ColumnMeta.PrimaryKey().Identity());
            this.StoredPropertyId = base.CreateInt32Column(@"StoredPropertyId", global::SqExpress.ColumnMeta.ForeignKey<TblStoredProperties>(t => t.Id));
            // No length is given for Expression, unlike PropertyCode in
            // TblUserDeviceDisplayProperties.
            this.Expression = base.CreateNullableStringColumn(@"Expression");
            // Because StoredPropertyId has a unique index, a stored property can have at most one
            // expression row.
            this.AddUniqueIndex(this.StoredPropertyId);
        }
        
        public global::SqExpress.Int32TableColumn Id { get; }
        
        public global::SqExpress.Int32TableColumn StoredPropertyId { get; }
        
        public global::SqExpress.NullableStringTableColumn Expression { get; }
    }
}
