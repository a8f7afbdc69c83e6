/*
 * Adds a nullable CaAuthorityName column to dbo.CertificateTemplates and fills it from each row's
 * linked authority template name, while Down drops the column again.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240214212702_IOT-19338")]
    public partial class IOT19338 : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows stay valid before the backfill and rows without a match
            // keep null.
            migrationBuilder.AddColumn<string>(
                name: "CaAuthorityName",
                table: "CertificateTemplates",
                type: "nvarchar(max)",
                schema: "dbo",
                nullable: true);

            // The inner join on CaTemplateId copies the matching
            // CertificateAuthorityTemplates.Name, leaving unmatched templates at null.
            string query = $@"
                UPDATE ct SET ct.CaAuthorityName = cat.Name 
                FROM CertificateTemplates ct 
                INNER JOIN CertificateAuthorityTemplates cat ON ct.CaTemplateId = cat.Id";

            // Queued after AddColumn, so the column exists when this runs.
            migrationBuilder.Sql(query);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "CaAuthorityName",
                table: "CertificateTemplates",
                schema: "dbo");
        }
    }
}
