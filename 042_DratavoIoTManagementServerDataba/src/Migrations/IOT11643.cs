namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed partial class IOT11643 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Devices", "LastSeenTime", c => c.DateTimeOffset(precision: 7));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Devices", "LastSeenTime");
        }
    }
}
