/*
 * Swaps the device inventory timestamp column: Up replaces FirstFoundTime and its index with a
 * nullable FirstTimeAtThisIP column and index, and Down restores the old column and index.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT105482 : DbMigration
    {
        public override void Up()
        {
            // The index is dropped first because SQL Server refuses to drop a column that an index
            // still covers.
            DropIndex("dbo.InventoryDevices", new[] { "FirstFoundTime" });
            AddColumn("dbo.InventoryDevices", "FirstTimeAtThisIP", c => c.DateTimeOffset(precision: 7));
            CreateIndex("dbo.InventoryDevices", "FirstTimeAtThisIP");
            DropColumn("dbo.InventoryDevices", "FirstFoundTime");
        }
        
        public override void Down()
        {
            AddColumn("dbo.InventoryDevices", "FirstFoundTime", c => c.DateTimeOffset(precision: 7));
            DropIndex("dbo.InventoryDevices", new[] { "FirstTimeAtThisIP" });
            DropColumn("dbo.InventoryDevices", "FirstTimeAtThisIP");
            CreateIndex("dbo.InventoryDevices", "FirstFoundTime");
        }
    }
}
