/*
 * Adds a nullable string CertificateBase64 column to IdentitySettings and drops it on downgrade.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT5998 : DbMigration
    {
        public override void Up()
        {
            // Unbounded string, so a full Base64 certificate fits.
            AddColumn("dbo.IdentitySettings", "CertificateBase64", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.IdentitySettings", "CertificateBase64");
        }
    }
}
