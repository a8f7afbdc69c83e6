namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using Dratavo.Connect.ManagementServer.DataStructures.Settings;
    using System.Data.Entity.Migrations;
    
    public partial class IOT10387 : DbMigration
    {
        public override void Up()
        {
            // The toggle is the former FeatureToggleEnum member AutoRelease, matched by its name.
            Sql(@$"Delete from FeatureToggles where ToggleName = 'AutoRelease'");
        }
        
        public override void Down()
        {
            // Restores the toggle as disabled (0), whatever value it had before Up.
            Sql(@$"INSERT INTO FeatureToggles values ('AutoRelease', 0)");
        }
    }
}
