/*
 * Adds an optional link from each CertificateAuthorityTemplates row to a CloudLinkAgents row
 * through a new nullable int column, which is indexed and bound by a foreign key; Down removes
 * these in reverse order.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20231115203420_IOT-18642")]
    public partial class IOT18642 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so existing templates stay valid and hold null until an
            // agent is assigned.
            migrationBuilder.AddColumn<int>(
                name: "CloudLinkAgentId",
                schema: "dbo",
                table: "CertificateAuthorityTemplates",
                type: "int",
                nullable: true);
            // Indexes the new column so lookups and joins of templates by agent avoid a full table
            // scan.
            migrationBuilder.CreateIndex(
                name: "IX_CertificateAuthorityTemplates_CloudLinkAgentId",
                schema: "dbo",
                table: "CertificateAuthorityTemplates",
                column: "CloudLinkAgentId");
            // No onDelete is passed, so the builder's default referential action applies when a
            // referenced agent is deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_CertificateAuthorityTemplates_CloudLinkAgents_CloudLinkAgentId",
                schema: "dbo",
                table: "CertificateAuthorityTemplates",
                column: "CloudLinkAgentId",
                principalSchema: "dbo",
                principalTable: "CloudLinkAgents",
                principalColumn: "Id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The constraint goes first, because the column cannot be dropped while a foreign key
            // still depends on it.
            migrationBuilder.DropForeignKey(
                name: "FK_CertificateAuthorityTemplates_CloudLinkAgents_CloudLinkAgentId",
                schema: "dbo",
                table: "CertificateAuthorityTemplates");
            // The index is dropped before the column for the same reason.
            migrationBuilder.DropIndex(
                name: "IX_CertificateAuthorityTemplates_CloudLinkAgentId",
                schema: "dbo",
                table: "CertificateAuthorityTemplates");
            // Any agent links stored in this column are lost when rolling back.
            migrationBuilder.DropColumn(
                name: "CloudLinkAgentId",
                schema: "dbo",
                table: "CertificateAuthorityTemplates");
        }
    }
}
