/*
 * Creates two tables, certificate authority templates and the certificate templates that reference
 * them, and removes both on rollback. Up creates the authority table first because the certificate
 * table's CaTemplateId key points at it. Each table gets CreatedBy and LastModifiedBy keys to
 * dbo.SecurityUsers. Down drops every foreign key before dropping the tables in reverse order. The
 * migration Id and target model come from the other partial of this class.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT9419 : DbMigration
    {
        public override void Up()
        {
            // Id is an identity key, and every column here is non-nullable, so inserts must supply
            // the name, format, description, both dates and both user ids.
            CreateTable(
                "dbo.CertificateAuthorityTemplates",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        CaTemplateName = c.String(nullable: false),
                        UsernamePasswordFormat = c.Int(nullable: false),
                        CaTemplateDescription = c.String(nullable: false),
                        ModifiedDate = c.DateTimeOffset(nullable: false, precision: 7),
                        CreatedDate = c.DateTimeOffset(nullable: false, precision: 7),
                        CreatedBy = c.Int(nullable: false),
                        LastModifiedBy = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // dbo.SecurityUsers must already exist with an Id column, or adding this constraint
            // fails and the migration stops partway.
            AddForeignKey("dbo.CertificateAuthorityTemplates", "CreatedBy", "dbo.SecurityUsers", "Id");
            AddForeignKey("dbo.CertificateAuthorityTemplates", "LastModifiedBy", "dbo.SecurityUsers", "Id");
            
            // DeletedDate and ExtendedKeyUsage are the only nullable columns, so a row with no
            // DeletedDate is not deleted. The inline CaTemplateId key needs the authority table
            // created above.
            CreateTable(
                "dbo.CertificateTemplates",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        CaTemplateId = c.Int(nullable: false),
                        ModifiedDate = c.DateTimeOffset(nullable: false, precision: 7),
                        CreatedDate = c.DateTimeOffset(nullable: false, precision: 7),
                        CreatedBy = c.Int(nullable: false),
                        LastModifiedBy = c.Int(nullable: false),
                        DeletedDate = c.DateTimeOffset(precision: 7),
                        SymmetricEncryption = c.String(nullable: false),
                        AsymmetricEncryption = c.String(nullable: false),
                        SignatureAlgorithm = c.String(nullable: false),
                        AddAiaCdpExtensions = c.Boolean(nullable: false),
                        UseNonExportableKey = c.Boolean(nullable: false),
                        ValidityInDays = c.Int(nullable: false),
                        KeyLength = c.Int(nullable: false),
                        EnableSmartCardLogon = c.Boolean(nullable: false),
                        ExtendedKeyUsage = c.Int(),
                        AllowPrivateKeyExport = c.Boolean(nullable: false),
                        SubjectNameDNSDomainName = c.Int(nullable: false),
                        SubjectAltNameDNSDomainName = c.Int(nullable: false),
                        KeyStorageProvider = c.String(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.CertificateAuthorityTemplates", t => t.CaTemplateId);
            
            // These audit keys are added after CreateTable, as for the authority table, rather
            // than inline.
            AddForeignKey("dbo.CertificateTemplates", "CreatedBy", "dbo.SecurityUsers", "Id");
            AddForeignKey("dbo.CertificateTemplates", "LastModifiedBy", "dbo.SecurityUsers", "Id");
        }
        
        public override void Down()
        {
            // All five constraints go first, since a table cannot be dropped while a foreign key
            // still references it.
            DropForeignKey("dbo.CertificateTemplates", "CaTemplateId", "dbo.CertificateAuthorityTemplates");
            DropForeignKey("dbo.CertificateTemplates", "LastModifiedBy", "dbo.SecurityUsers");
            DropForeignKey("dbo.CertificateTemplates", "CreatedBy", "dbo.SecurityUsers");
            DropForeignKey("dbo.CertificateAuthorityTemplates", "LastModifiedBy", "dbo.SecurityUsers");
            DropForeignKey("dbo.CertificateAuthorityTemplates", "CreatedBy", "dbo.SecurityUsers");
            // The certificate table is dropped first because its CaTemplateId referenced the
            // authority table.
            DropTable("dbo.CertificateTemplates");
            DropTable("dbo.CertificateAuthorityTemplates");
        }
    }
}
