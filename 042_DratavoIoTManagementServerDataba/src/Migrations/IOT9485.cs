/*
 * Entity Framework migration that adds certificate storage and a device-to-certificate link table.
 * Up creates both tables and Down removes them in reverse order. The migration Id and target model
 * come from the other half of this partial class. Devices and CertificateTemplates must already
 * exist, because the new foreign keys reference them and neither method creates or drops them.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT9485 : DbMigration
    {
        public override void Up()
        {
            // Certificates is created first because DeviceToCertificates holds a foreign key to
            // it. Deleting a template cascades to its certificates, and from there to their device
            // links.
            CreateTable(
                "dbo.Certificates",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Thumbprint = c.String(maxLength: 512),
                        IssuedTo = c.String(maxLength: 512),
                        IssuedToCommon = c.String(nullable: true, maxLength: 100),
                        ValidFrom = c.Int(nullable: false),
                        IssuedBy = c.Int(nullable: false),
                        IssuedByCommon = c.String(maxLength: 256),
                        CertificateString = c.String(maxLength: 512),
                        KeyString = c.String(maxLength: 512),
                        IssuedOn = c.DateTimeOffset(nullable: false, precision: 7),
                        ExpireOn = c.DateTimeOffset(nullable: false, precision: 7),
                        TemplateId = c.Int(nullable: false),
                        CertSHA1Str = c.String(nullable: true, maxLength: 256),
                        NotificationStatus = c.Int(nullable: false),
                        RevocationStatus = c.Int(nullable: false),
                        LastUpdated = c.DateTimeOffset(nullable: true, precision: 7),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.CertificateTemplates", t => t.TemplateId, cascadeDelete: true)
                .Index(t => t.TemplateId);
            
            // Each row pairs one device with one certificate. Cascade delete on both keys means
            // that removing either a device or a certificate also removes its link rows.
            CreateTable(
                "dbo.DeviceToCertificates",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        DeviceId = c.Int(nullable: false),
                        CertificateId = c.Int(nullable: false),
                        LastUpdated = c.DateTimeOffset(nullable: true, precision: 7),
                        IssuanceStatus = c.Int(nullable: false),
                        AssignedOn = c.DateTimeOffset(nullable: false, precision: 7),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Certificates", t => t.CertificateId, cascadeDelete: true)
                .ForeignKey("dbo.Devices", t => t.DeviceId, cascadeDelete: true)
                .Index(t => t.DeviceId)
                .Index(t => t.CertificateId);
            
        }
        
        public override void Down()
        {
            // Foreign keys go first so that no constraint still references a table when it is
            // dropped.
            DropForeignKey("dbo.DeviceToCertificates", "DeviceId", "dbo.Devices");
            DropForeignKey("dbo.DeviceToCertificates", "CertificateId", "dbo.Certificates");
            DropForeignKey("dbo.Certificates", "TemplateId", "dbo.CertificateTemplates");
            DropIndex("dbo.DeviceToCertificates", new[] { "CertificateId" });
            DropIndex("dbo.DeviceToCertificates", new[] { "DeviceId" });
            DropIndex("dbo.Certificates", new[] { "TemplateId" });
            // DeviceToCertificates is dropped before Certificates because it references
            // Certificates through CertificateId.
            DropTable("dbo.DeviceToCertificates");
            DropTable("dbo.Certificates");
        }
    }
}
