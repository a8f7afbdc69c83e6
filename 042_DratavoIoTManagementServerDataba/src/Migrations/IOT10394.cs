namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using Dratavo.Connect.ManagementServer.DataStructures.Settings;
    using System.Data.Entity.Migrations;
    
    public partial class IOT10394 : DbMigration
    {
        public override void Up()
        {
            // Adds the toggle disabled (0). Running it twice inserts a duplicate unless the table
            // has a key on the name.
            Sql(@$"INSERT INTO FeatureToggles values ('LockRules', 0)");
        }
        
        public override void Down()
        {
            // Matches the row by the name of the former FeatureToggleEnum member LockRules, as
            // inserted in Up.
            Sql(@$"Delete from FeatureToggles where ToggleName = 'LockRules'");
        }
    }
}
