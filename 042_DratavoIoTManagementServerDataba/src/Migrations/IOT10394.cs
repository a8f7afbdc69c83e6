namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using DataStructures.Settings;
    using System.Data.Entity.Migrations;
    
    public partial class IOT10394 : DbMigration
    {
        public override void Up()
        {
            // Adds the toggle disabled (0). Running it twice inserts a duplicate unless the table
            // has a key on the name.
            Sql(@$"INSERT INTO FeatureToggles values ('{FeatureToggleEnum.LockRules}', 0)");
        }
        
        public override void Down()
        {
            // Matches the row by the enum member's name, so that name must still match the
            // inserted one.
            Sql(@$"Delete from FeatureToggles where ToggleName = '{FeatureToggleEnum.LockRules}'");
        }
    }
}
