namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class IOT10673 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.PropertyBasedGroupMapings", "MappingProperty", c => c.Int(nullable: false));
            Sql("Update dbo.PropertyBasedGroupMapings Set MappingProperty = 1");
            DropColumn("dbo.DeviceTypeInGroupMappings", "DevicePropertyName");
        }
        
        public override void Down()
        {
            AddColumn("dbo.DeviceTypeInGroupMappings", "DevicePropertyName", c => c.String());
            DropColumn("dbo.PropertyBasedGroupMapings", "MappingProperty");
        }
    }
}
