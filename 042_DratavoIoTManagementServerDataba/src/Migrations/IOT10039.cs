/*
 * Makes a certificate's template link optional: Up turns Certificates.TemplateId into a nullable
 * int and re-adds its foreign key without cascade delete, and Down reverses both.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations {
    using System.Data.Entity.Migrations;
    
    public partial class IOT10039 : DbMigration {
        public override void Up() {
            // The foreign key and index depend on TemplateId, so they are dropped before
            // AlterColumn and rebuilt after it.
            DropForeignKey("dbo.Certificates", "TemplateId", "dbo.CertificateTemplates");
            DropIndex("dbo.Certificates", new[] { "TemplateId" });
            AlterColumn("dbo.Certificates", "TemplateId", c => c.Int());
            CreateIndex("dbo.Certificates", "TemplateId");
            AddForeignKey("dbo.Certificates", "TemplateId", "dbo.CertificateTemplates", "Id");
        }
        
        public override void Down() {
            DropForeignKey("dbo.Certificates", "TemplateId", "dbo.CertificateTemplates");
            DropIndex("dbo.Certificates", new[] { "TemplateId" });
            // This fails if any certificate has a null TemplateId, since the column becomes
            // non-nullable again.
            AlterColumn("dbo.Certificates", "TemplateId", c => c.Int(nullable: false));
            CreateIndex("dbo.Certificates", "TemplateId");
            AddForeignKey("dbo.Certificates", "TemplateId", "dbo.CertificateTemplates", "Id", cascadeDelete: true);
        }
    }
}
