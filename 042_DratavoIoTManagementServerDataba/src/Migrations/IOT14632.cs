/*
 * Reshapes how certificate auto-renewal is stored. Up replaces the IsAutomaticRenewal flag on
 * CertificateTemplates with an AutoRenewalAction integer and an optional AutoRenewalDeployAfter
 * timestamp. It also adds RenewDate, DeployDate and ErrorMessage to Certificates. Down undoes each
 * step in reverse order.
 */
using System;
using System.Data.Entity.Migrations;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    public sealed partial class IOT14632 : DbMigration
    {
        public override void Up()
        {
            // The column is non-nullable, so templates that already exist receive the integer
            // default.
            AddColumn("dbo.CertificateTemplates", "AutoRenewalAction", c => c.Int(nullable: false));
            // Precision 7 stores the offset time at 100-nanosecond resolution.
            AddColumn("dbo.CertificateTemplates", "AutoRenewalDeployAfter", c => c.DateTimeOffset(nullable: true, precision: 7));
            AddColumn("dbo.Certificates", "RenewDate", c => c.DateTimeOffset(nullable: true, precision: 7));
            AddColumn("dbo.Certificates", "DeployDate", c => c.DateTimeOffset(nullable: true, precision: 7));
            AddColumn("dbo.Certificates", "ErrorMessage", c => c.String(nullable: true));
            DropColumn("dbo.CertificateTemplates", "IsAutomaticRenewal");
        }

        public override void Down()
        {
            // The flag comes back as non-nullable, and each row takes the boolean default rather
            // than its earlier value.
            AddColumn("dbo.CertificateTemplates", "IsAutomaticRenewal", c => c.Boolean(nullable: false));
            DropColumn("dbo.Certificates", "ErrorMessage");
            DropColumn("dbo.Certificates", "DeployDate");
            DropColumn("dbo.Certificates", "RenewDate");
            DropColumn("dbo.CertificateTemplates", "AutoRenewalDeployAfter");
            DropColumn("dbo.CertificateTemplates", "AutoRenewalAction");
        }
    }
}
