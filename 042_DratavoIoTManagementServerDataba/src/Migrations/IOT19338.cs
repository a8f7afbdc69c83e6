/*
 * Adds a nullable CaAuthorityName text column to dbo.CertificateTemplates and backfills it from
 * the Name of the CertificateAuthorityTemplates row its CaTemplateId points to; Down removes the
 * column again.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240214212702_IOT-19338")]
    public partial class IOT19338 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable so existing rows stay valid before the backfill; rows with no matching
            // authority template keep null, since the inner join skips them.
            migrationBuilder.AddColumn<string>(
                name: "CaAuthorityName",
                schema: "dbo",
                table: "CertificateTemplates",
                type: "nvarchar(max)",
                nullable: true);

            const string setCaAuthorityName = @"
                UPDATE ct SET ct.CaAuthorityName = cat.Name 
                FROM CertificateTemplates ct 
                INNER JOIN CertificateAuthorityTemplates cat ON ct.CaTemplateId = cat.Id";
            // Must run after AddColumn, because the UPDATE writes to the new column.
            migrationBuilder.Sql(setCaAuthorityName);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards the copied names, but rerunning Up copies them again.
            migrationBuilder.DropColumn(
                name: "CaAuthorityName",
                schema: "dbo",
                table: "CertificateTemplates");
        }
    }
}
