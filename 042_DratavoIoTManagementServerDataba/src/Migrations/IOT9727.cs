/*
 * Migration that makes CertificateTemplates.LastUsedForCertificationGeneration nullable in Up, and
 * makes it required again in Down.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT9727 : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.CertificateTemplates", "LastUsedForCertificationGeneration", c => c.DateTimeOffset(precision: 7));
        }
        
        public override void Down()
        {
            // Rows left holding null would block this change back to non-nullable.
            AlterColumn("dbo.CertificateTemplates", "LastUsedForCertificationGeneration", c => c.DateTimeOffset(nullable: false, precision: 7));
        }
    }
}
