namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class IOT11645 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ApiClients", "IsEditable", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.ApiClients", "IsEditable");
        }
    }
}
