/*
 * Adds a nullable LastFired timestamp to Rules; existing rows get null, so no default is needed.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT4979 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Rules", "LastFired", c => c.DateTimeOffset(precision: 7));
        }
        
        public override void Down()
        {
            // Reverting discards every stored value.
            DropColumn("dbo.Rules", "LastFired");
        }
    }
}
