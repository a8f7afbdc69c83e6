/*
 * Replaces the three fixed UserTag1 to UserTag3 columns on UserPreferences with a PropertyName and
 * PropertyValue pair of nullable string columns; downgrade restores the tag columns and drops the
 * pair.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT5978 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.UserPreferences", "PropertyName", c => c.String());
            AddColumn("dbo.UserPreferences", "PropertyValue", c => c.String());
            // Tag values are dropped, not copied into the new pair.
            DropColumn("dbo.UserPreferences", "UserTag1");
            DropColumn("dbo.UserPreferences", "UserTag2");
            DropColumn("dbo.UserPreferences", "UserTag3");
        }
        
        public override void Down()
        {
            // Down re-adds the columns in reverse of Up's order, and they come back empty.
            AddColumn("dbo.UserPreferences", "UserTag3", c => c.String());
            AddColumn("dbo.UserPreferences", "UserTag2", c => c.String());
            AddColumn("dbo.UserPreferences", "UserTag1", c => c.String());
            DropColumn("dbo.UserPreferences", "PropertyValue");
            DropColumn("dbo.UserPreferences", "PropertyName");
        }
    }
}
