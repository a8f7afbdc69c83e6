namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class IOT9596 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ProductInformations", "Fqdn", c => c.String(maxLength: 64));
        }
        
        public override void Down()
        {
            DropColumn("dbo.ProductInformations", "Fqdn");
        }
    }
}
