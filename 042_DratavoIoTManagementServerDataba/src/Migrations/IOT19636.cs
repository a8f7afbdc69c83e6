/*
 * Adds an optional link from each row of dbo.LdapConnectionConfigurations to a row in
 * dbo.CloudLinkAgents. Up adds the column, indexes it and then constrains it with a foreign key.
 * Down removes the same three objects in reverse order.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240402174233_IOT-19636")]
    public partial class IOT19636 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so existing rows stay valid and hold null until an agent is
            // assigned.
            migrationBuilder.AddColumn<int>(
                name: "CloudLinkAgentId",
                schema: "dbo",
                table: "LdapConnectionConfigurations",
                type: "int",
                nullable: true);

            // Indexing the new column speeds lookups and joins of configurations by agent.
            migrationBuilder.CreateIndex(
                name: "IX_LdapConnectionConfigurations_CloudLinkAgentId",
                schema: "dbo",
                table: "LdapConnectionConfigurations",
                column: "CloudLinkAgentId");

            // The foreign key can only be created after the column exists, and each non-null value
            // must match an Id in CloudLinkAgents.
            migrationBuilder.AddForeignKey(
                name: "FK_LdapConnectionConfigurations_CloudLinkAgents_CloudLinkAgentId",
                schema: "dbo",
                table: "LdapConnectionConfigurations",
                column: "CloudLinkAgentId",
                principalSchema: "dbo",
                principalTable: "CloudLinkAgents",
                principalColumn: "Id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The constraint is dropped first because the column it references cannot be removed
            // while the constraint remains.
            migrationBuilder.DropForeignKey(
                name: "FK_LdapConnectionConfigurations_CloudLinkAgents_CloudLinkAgentId",
                schema: "dbo",
                table: "LdapConnectionConfigurations");

            migrationBuilder.DropIndex(
                name: "IX_LdapConnectionConfigurations_CloudLinkAgentId",
                schema: "dbo",
                table: "LdapConnectionConfigurations");

            // Dropping the column discards any stored agent links.
            migrationBuilder.DropColumn(
                name: "CloudLinkAgentId",
                schema: "dbo",
                table: "LdapConnectionConfigurations");
        }
    }
}
