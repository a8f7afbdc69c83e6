/*
 * Reshapes the renewal settings in dbo.CertificateTemplates. It adds six non-null columns with
 * defaults, fills three of them from old columns with raw SQL, and then drops AutoRenewalAction
 * and AutoRenewalDeployAfter. The order matters: the columns must exist before the UPDATE
 * statements write to them, and the old columns must still exist while those statements read them.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;


#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    public partial class IOT26758certretry : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Add AutoRenew column, existing rows get false
            migrationBuilder.AddColumn<bool>(
                name: "AutoRenew",
                table: "CertificateTemplates",
                type: "bit",
                schema: "dbo",
                nullable: false,
                defaultValue: false);
            // Add DaysBeforeNotification (existing rows populated from DaysBeforeAutomaticRenewal)
            migrationBuilder.AddColumn<int>(
                name: "DaysBeforeNotification",
                table: "CertificateTemplates",
                type: "int",
                schema: "dbo",
                nullable: false,
                defaultValueSql: "((0))"); // Default to 0, then update with SQL from DaysBeforeAutomaticRenewal
            
            // Rows whose AutoRenewalDeployAfter is NULL keep this 17:00 default. Other rows are
            // overwritten later with the UTC time of day of the old value, so 09:30 at +02:00
            // becomes 07:30.
            migrationBuilder.AddColumn<TimeOnly>(
                name: "DeployTimeWindowStart",
                table: "CertificateTemplates",
                type: "time",
                schema: "dbo",
                nullable: false,
                defaultValueSql: "('17:00:00')"); 

            // This 19:00 default is replaced in every row, because the later UPDATE has no WHERE
            // clause and sets the end to the start plus two hours. Only the time part is kept, so
            // a start of 23:00 gives an end of 01:00.
            migrationBuilder.AddColumn<TimeOnly>(
                name: "DeployTimeWindowEnd",
                table: "CertificateTemplates",
                type: "time",
                schema: "dbo",
                nullable: false,
                defaultValueSql: "('19:00:00')");
                
            
            // No later statement touches this column, so existing rows end up with 0.
            migrationBuilder.AddColumn<int>(
                name: "RetryAttempts",
                table: "CertificateTemplates",
                type: "int",
                schema: "dbo",
                nullable: false,
                defaultValueSql: "((0))"); 

            // Like RetryAttempts, existing rows keep 0 here.
            migrationBuilder.AddColumn<int>(
                name: "RetryDelayInSeconds",
                table: "CertificateTemplates",
                type: "int",
                schema: "dbo",
                nullable: false,
                defaultValueSql: "((0))");
                
            // Populate AutoRenew based on previous AutoRenewalAction
            migrationBuilder.Sql(@"
                UPDATE [dbo].[CertificateTemplates]
                SET [AutoRenew] = CASE WHEN [AutoRenewalAction] <> 0 THEN 1 ELSE 0 END");
            // Populate DeployTimeWindowStart from previous AutoRenewalDeployAfter
            migrationBuilder.Sql(@"
                UPDATE [dbo].[CertificateTemplates]
                SET [DeployTimeWindowStart] = CONVERT(time, SWITCHOFFSET([AutoRenewalDeployAfter], '+00:00'))
                WHERE [AutoRenewalDeployAfter] IS NOT NULL");
            // Populate DeployTimeWindowEnd based on DeployTimeWindowStart + 2 hours
            migrationBuilder.Sql(@"
                UPDATE [dbo].[CertificateTemplates]
                SET [DeployTimeWindowEnd] = CONVERT(time, DATEADD(hour, 2, CAST([DeployTimeWindowStart] AS datetime)))");
            // Populate DaysBeforeNotification from previous DaysBeforeAutomaticRenewal
            migrationBuilder.Sql(@"
                UPDATE [dbo].[CertificateTemplates]
                SET [DaysBeforeNotification] = [DaysBeforeAutomaticRenewal]");
            
            // This drop must come after the UPDATE that derives AutoRenew. Run earlier, that
            // statement would refer to a column that no longer exists.
            migrationBuilder.DropColumn(
                name: "AutoRenewalAction",
                table: "CertificateTemplates",
                schema: "dbo");
            // After this drop, the date part and original offset of the old deploy time are gone.
            // Only the UTC time of day copied into DeployTimeWindowStart remains.
            migrationBuilder.DropColumn(
                name: "AutoRenewalDeployAfter",
                table: "CertificateTemplates",
                schema: "dbo");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
