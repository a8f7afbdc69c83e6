/*
 * Describes dbo.UserPreferences for SqExpress as name and value string pairs stored per security
 * user. Only a non-unique index on UserId is declared, so a user may have several rows with the
 * same PropertyName.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblUserPreferences : global::SqExpress.TableBase
    {
        public TblUserPreferences() : this(global::SqExpress.Alias.Auto)
        {
        }
        
        public TblUserPreferences(global::SqExpress.Alias alias) : base(@"dbo", @"UserPreferences", alias)
        {
            this.Id = base.CreateInt32Column(@"Id", global::SqExpress.ColumnMeta.PrimaryKey().Identity());
            this.UserId = base.CreateInt32Column(@"UserId", global::SqExpress.ColumnMeta.ForeignKey<TblSecurityUsers>(t => t.Id));
            // Both PropertyName and PropertyValue are declared without a length and accept null.
            this.PropertyName = base.CreateNullableStringColumn(@"PropertyName");
            this.PropertyValue = base.CreateNullableStringColumn(@"PropertyValue");
            this.AddIndex(this.UserId);
        }
        
        public global::SqExpress.Int32TableColumn Id { get; }
        
        public global::SqExpress.Int32TableColumn UserId { get; }
        
        public global::SqExpress.NullableStringTableColumn PropertyName { get; }
        
        public global::SqExpress.NullableStringTableColumn PropertyValue { get; }
    }
}
