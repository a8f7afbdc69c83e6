/*
 * Indexes Devices.InternalId on upgrade and removes that index on downgrade.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class IOT5371 : DbMigration
    {
        public override void Up()
        {
            CreateIndex("dbo.Devices", "InternalId");
        }
        
        public override void Down()
        {
            // Given the columns, EF derives the same default index name CreateIndex produced.
            DropIndex("dbo.Devices", new[] { "InternalId" });
        }
    }
}
