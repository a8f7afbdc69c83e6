namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class IOT5497 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.DeviceGroups", "Tag", c => c.String(maxLength: 100));
        }
        
        public override void Down()
        {
            DropColumn("dbo.DeviceGroups", "Tag");
        }
    }
}
