/*
 * Creates the ProductInformations table on upgrade and drops it on downgrade.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT5089 : DbMigration
    {
        public override void Up()
        {
            // Both string columns are nullable and given no maximum length; Id is an identity
            // primary key.
            CreateTable(
                "dbo.ProductInformations",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        BrandingId = c.String(),
                        HostName = c.String(),
                    })
                .PrimaryKey(t => t.Id);
            
        }
        
        public override void Down()
        {
            // Any stored rows are lost.
            DropTable("dbo.ProductInformations");
        }
    }
}
