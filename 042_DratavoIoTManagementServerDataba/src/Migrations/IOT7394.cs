/*
 * Adds a required CertificateActionFailed flag to ConnectCertificates, and Down drops it again.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT7394 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ConnectCertificates", "CertificateActionFailed", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            // The two literals join to the table name dbo.ConnectCertificates.
            DropColumn("dbo." +
                "ConnectCertificates", "CertificateActionFailed");
        }
    }
}
