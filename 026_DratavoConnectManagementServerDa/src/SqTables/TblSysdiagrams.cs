/*
 * Describes dbo.sysdiagrams, the table SQL Server uses to store database diagrams, for use in
 * SqExpress queries. The C# property names differ from the snake_case column names, so code refers
 * to DiagramId while the SQL reads diagram_id.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblSysdiagrams : global::SqExpress.TableBase
    {
        public TblSysdiagrams() : this(global::SqExpress.Alias.Auto)
        {
        }
        
        public TblSysdiagrams(global::SqExpress.Alias alias) : base(@"dbo", @"sysdiagrams", alias)
        {
            this.DiagramId = base.CreateInt32Column(@"diagram_id", global::SqExpress.ColumnMeta.PrimaryKey().Identity());
            // Name is non-nullable and capped at 128 characters.
            this.Name = base.CreateStringColumn(@"name", 128);
            this.PrincipalId = base.CreateInt32Column(@"principal_id");
            this.Version = base.CreateNullableInt32Column(@"version");
            this.Definition = base.CreateNullableByteArrayColumn(@"definition");
            // This unique index on (principal_id, name) stops one principal from holding two
            // diagrams with the same name, while different principals may reuse a name.
            this.AddUniqueIndex(this.PrincipalId, this.Name);
        }
        
        public global::SqExpress.Int32TableColumn DiagramId { get; }
        
        public global::SqExpress.StringTableColumn Name { get; }
        
        public global::SqExpress.Int32TableColumn PrincipalId { get; }
        
        public global::SqExpress.NullableInt32TableColumn Version { get; }
        
        public global::SqExpress.NullableByteArrayTableColumn Definition { get; }
    }
}
