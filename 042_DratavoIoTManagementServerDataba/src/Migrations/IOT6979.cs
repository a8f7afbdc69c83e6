/*
 * Adds two columns to ConnectCertificates, a required ReadyToSwitch flag and an optional
 * ComponentConnectedTo string, and Down drops both again.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT6979 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ConnectCertificates", "ReadyToSwitch", c => c.Boolean(nullable: false));
            AddColumn("dbo.ConnectCertificates", "ComponentConnectedTo", c => c.String());
        }
        
        public override void Down()
        {
            // Neither column depends on the other, so the drop order does not matter, but their
            // values are lost.
            DropColumn("dbo.ConnectCertificates", "ReadyToSwitch");
            DropColumn("dbo.ConnectCertificates", "ComponentConnectedTo");
        }
    }
}
