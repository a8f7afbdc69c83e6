/*
 * Describes dbo.UserDeviceDisplayProperties for SqExpress, where each row attaches a property code
 * to a security user.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblUserDeviceDisplayProperties : global::SqExpress.TableBase
    {
        public TblUserDeviceDisplayProperties() : this(global::SqExpress.Alias.Auto)
        {
        }
        
        public TblUserDeviceDisplayProperties(global::SqExpress.Alias alias) : base(@"dbo", @"UserDeviceDisplayProperties", alias)
        {
            this.Id = base.CreateInt32Column(@"Id", global::SqExpress.ColumnMeta.PrimaryKey().Identity());
            // PropertyCode may be null and is declared with a maximum length of 255.
            this.PropertyCode = base.CreateNullableStringColumn(@"PropertyCode", 255);
            this.UserId = base.CreateInt32Column(@"UserId", global::SqExpress.ColumnMeta.ForeignKey<TblSecurityUsers>(t => t.Id));
            // The index on UserId is not unique, so one user may have many rows.
            this.AddIndex(this.UserId);
        }
        
        public global::SqExpress.Int32TableColumn Id { get; }
        
        public global::SqExpress.NullableStringTableColumn PropertyCode { get; }
        
        public global::SqExpress.Int32TableColumn UserId { get; }
    }
}
