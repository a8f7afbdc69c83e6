namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class IOT9596v1 : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.ProductInformations", "Fqdn", c => c.String(maxLength: 255));
        }
        
        public override void Down()
        {
            AlterColumn("dbo.ProductInformations", "Fqdn", c => c.String(maxLength: 64));
        }
    }
}
