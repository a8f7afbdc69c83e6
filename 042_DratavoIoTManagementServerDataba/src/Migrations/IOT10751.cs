/*
 * Adds a text UniqueId column to Canvas and lifts the NOT NULL rule on CreatedByUserId.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT10751 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Canvas", "UniqueId", c => c.String());
            // Existing values stay as they are.
            AlterColumn("dbo.Canvas", "CreatedByUserId", c => c.Int(nullable: true));
        }
        
        public override void Down()
        {
        }
    }
}
