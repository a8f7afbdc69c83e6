/*
 * Adds an optional StoredPropertyId column to dbo.GroupMappingsCustomAttributes with a foreign key
 * to dbo.StoredProperties.Id; Down removes both.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.Data.Entity.Migrations;
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class IOT16499 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.GroupMappingsCustomAttributes", "StoredPropertyId", c => c.Int());
            AddForeignKey("dbo.GroupMappingsCustomAttributes", "StoredPropertyId", "dbo.StoredProperties", "Id");
        }
        
        public override void Down()
        {
            // The foreign key is dropped first, because SQL Server will not drop a column that a
            // constraint still references.
            DropForeignKey("dbo.GroupMappingsCustomAttributes", "StoredPropertyId", "dbo.StoredProperties");
            DropColumn("dbo.GroupMappingsCustomAttributes", "StoredPropertyId");
        }
    }
}
