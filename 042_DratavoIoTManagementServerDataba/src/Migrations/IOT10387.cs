namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using DataStructures.Settings;
    using System.Data.Entity.Migrations;
    
    public partial class IOT10387 : DbMigration
    {
        public override void Up()
        {
            // The toggle name comes from the enum member's name, so renaming that member changes
            // which row is deleted.
            Sql(@$"Delete from FeatureToggles where ToggleName = '{FeatureToggleEnum.AutoRelease}'");
        }
        
        public override void Down()
        {
            // Restores the toggle as disabled (0), whatever value it had before Up.
            Sql(@$"INSERT INTO FeatureToggles values ('{FeatureToggleEnum.AutoRelease}', 0)");
        }
    }
}
