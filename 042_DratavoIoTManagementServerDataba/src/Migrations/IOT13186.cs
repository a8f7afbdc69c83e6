/*
 * Adds a string column SourceGroupIdsString to the PropertyBasedGroupMapings table on upgrade and
 * drops it on rollback.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT13186 : DbMigration
    {
        public override void Up()
        {
            // With no options, c.String() gives a nullable column of unbounded length.
            AddColumn("dbo.PropertyBasedGroupMapings", "SourceGroupIdsString", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.PropertyBasedGroupMapings", "SourceGroupIdsString");
        }
    }
}
