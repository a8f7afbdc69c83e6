/*
 * Adds an optional link from certificate authority templates to cloud link agents, and removes it
 * again. Up adds a nullable int column, indexes it, then makes it a foreign key to
 * CloudLinkAgents.Id. Down removes those three objects in reverse order.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20231115203420_IOT-18642")]
    public partial class IOT18642 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing template rows stay valid without a value; a null means the
            // template has no agent.
            migrationBuilder.AddColumn<int>(
                name: "CloudLinkAgentId",
                schema: "dbo",
                table: "CertificateAuthorityTemplates",
                type: "int",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_CertificateAuthorityTemplates_CloudLinkAgentId",
                schema: "dbo",
                table: "CertificateAuthorityTemplates",
                column: "CloudLinkAgentId");

            // NoAction makes the database reject deleting or re-keying an agent while templates
            // still reference it, rather than cascading or nulling.
            migrationBuilder.AddForeignKey(
                name: "FK_CertificateAuthorityTemplates_CloudLinkAgents_CloudLinkAgentId",
                schema: "dbo",
                table: "CertificateAuthorityTemplates",
                column: "CloudLinkAgentId",
                principalSchema: "dbo",
                principalTable: "CloudLinkAgents",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction,
                onUpdate: ReferentialAction.NoAction);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The key and index depend on the column, so they are dropped before it.
            migrationBuilder.DropForeignKey(
                name: "FK_CertificateAuthorityTemplates_CloudLinkAgents_CloudLinkAgentId",
                schema: "dbo",
                table: "CertificateAuthorityTemplates");

            migrationBuilder.DropIndex(
                name: "IX_CertificateAuthorityTemplates_CloudLinkAgentId",
                schema: "dbo",
                table: "CertificateAuthorityTemplates");

            // Any stored agent links are lost here.
            migrationBuilder.DropColumn(
                name: "CloudLinkAgentId",
                schema: "dbo",
                table: "CertificateAuthorityTemplates");
        }
    }
}
