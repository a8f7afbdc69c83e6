/*
 * Swaps the LDAP-related unique indexes on SecurityUsers and adds one on
 * LdapConnectionConfigurations, with Down restoring the earlier index set. Up limits the
 * external-id uniqueness to enabled users, lets many users share one LDAP configuration, and makes
 * each Server and Port pair unique.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    public partial class IOT18296ldap2 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_SecurityUsers_ExternalId_LdapConnectionConfigurationId",
                table: "SecurityUsers",
                schema: "dbo");

            migrationBuilder.DropIndex(
                name: "IX_SecurityUsers_LdapConnectionConfigurationId",
                table: "SecurityUsers",
                schema: "dbo");

            // The filter keeps only rows with IsEnabled = 1, so in effect (ExternalId,
            // LdapConnectionConfigurationId) is unique among enabled users. One enabled row and
            // one disabled row with the same pair are accepted, but a second enabled row is
            // rejected.
            migrationBuilder.CreateIndex(
                name: "IX_SecurityUsers_ExternalId_LdapConnectionConfigurationId_IsEnabled",
                table: "SecurityUsers",
                columns: new[] { "ExternalId", "LdapConnectionConfigurationId", "IsEnabled" },
                schema: "dbo",
                unique: true,
                filter: "ExternalId IS NOT NULL AND LdapConnectionConfigurationId IS NOT NULL AND IsEnabled = 1");

            // Unlike the dropped version, this index is not unique, so any number of users may
            // reference the same configuration.
            migrationBuilder.CreateIndex(
                name: "IX_SecurityUsers_LdapConnectionConfigurationId",
                table: "SecurityUsers",
                column: "LdapConnectionConfigurationId",
                schema: "dbo");

            // Creating this index fails if two existing configurations already share a Server and
            // Port.
            migrationBuilder.CreateIndex(
                name: "IX_LdapConnectionConfigurations_Server_Port",
                table: "LdapConnectionConfigurations",
                columns: new[] { "Server", "Port" },
                schema: "dbo",
                unique: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_SecurityUsers_ExternalId_LdapConnectionConfigurationId_IsEnabled",
                table: "SecurityUsers",
                schema: "dbo");

            migrationBuilder.DropIndex(
                name: "IX_SecurityUsers_LdapConnectionConfigurationId",
                table: "SecurityUsers",
                schema: "dbo");

            migrationBuilder.DropIndex(
                name: "IX_LdapConnectionConfigurations_Server_Port",
                table: "LdapConnectionConfigurations",
                schema: "dbo");

            // Uniqueness here again covers disabled users, so rollback fails if a disabled and an
            // enabled row share the pair.
            migrationBuilder.CreateIndex(
                name: "IX_SecurityUsers_ExternalId_LdapConnectionConfigurationId",
                table: "SecurityUsers",
                columns: new[] { "ExternalId", "LdapConnectionConfigurationId" },
                schema: "dbo",
                unique: true,
                filter: "[ExternalId] IS NOT NULL AND [LdapConnectionConfigurationId] IS NOT NULL");

            // Rollback also fails if several users reference the same configuration.
            migrationBuilder.CreateIndex(
                name: "IX_SecurityUsers_LdapConnectionConfigurationId",
                table: "SecurityUsers",
                column: "LdapConnectionConfigurationId",
                schema: "dbo",
                unique: true,
                filter: "[LdapConnectionConfigurationId] IS NOT NULL");
        }
    }
}
