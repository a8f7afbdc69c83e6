/*
 * Entity Framework Core migration that adds an optional link from each
 * dbo.LdapConnectionConfigurations row to a dbo.CloudLinkAgents row. Up adds the column, indexes
 * it, then constrains it with a foreign key. Down removes these in the opposite order.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240402174233_IOT-19636")]
    public partial class IOT19636 : Migration
    {
        /// <inheritdoc />
        protected override void Up( MigrationBuilder migrationBuilder )
        {
            // The column is nullable, so existing rows get null and need no default agent.
            migrationBuilder.AddColumn<int>(
                name: "CloudLinkAgentId",
                schema: "dbo",
                table: "LdapConnectionConfigurations",
                type: "int",
                nullable: true );

            migrationBuilder.CreateIndex(
                name: "IX_LdapConnectionConfigurations_CloudLinkAgentId",
                schema: "dbo",
                table: "LdapConnectionConfigurations",
                column: "CloudLinkAgentId" );

            // With NoAction, the database neither cascades nor clears the reference, so deleting
            // an agent that is still referenced fails the constraint check.
            migrationBuilder.AddForeignKey(
                name: "FK_LdapConnectionConfigurations_CloudLinkAgents_CloudLinkAgentId",
                schema: "dbo",
                table: "LdapConnectionConfigurations",
                column: "CloudLinkAgentId",
                principalSchema: "dbo",
                principalTable: "CloudLinkAgents",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction );
        }

        /// <inheritdoc />
        protected override void Down( MigrationBuilder migrationBuilder )
        {
            // The constraint is dropped first because the column cannot be removed while a foreign
            // key still references it.
            migrationBuilder.DropForeignKey(
                name: "FK_LdapConnectionConfigurations_CloudLinkAgents_CloudLinkAgentId",
                schema: "dbo",
                table: "LdapConnectionConfigurations" );

            migrationBuilder.DropIndex(
                name: "IX_LdapConnectionConfigurations_CloudLinkAgentId",
                schema: "dbo",
                table: "LdapConnectionConfigurations" );

            // Dropping the column discards any agent links stored in it.
            migrationBuilder.DropColumn(
                name: "CloudLinkAgentId",
                schema: "dbo",
                table: "LdapConnectionConfigurations" );
        }
    }
}
