/*
 * Reshapes the indexes on SecurityUsers and LdapConnectionConfigurations: Up swaps the unique
 * external-id index for one counting only enabled users, makes the per-configuration index
 * non-unique and makes Server plus Port unique; Down restores the earlier pair.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    public partial class IOT18296ldap2 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Both old indexes are dropped first, because the per-configuration index is recreated
            // below under the same name.
            migrationBuilder.DropIndex(
                name: "IX_SecurityUsers_ExternalId_LdapConnectionConfigurationId",
                schema: "dbo",
                table: "SecurityUsers");

            migrationBuilder.DropIndex(
                name: "IX_SecurityUsers_LdapConnectionConfigurationId",
                schema: "dbo",
                table: "SecurityUsers");

            // Only enabled rows are indexed, so IsEnabled is always 1 inside the index. Two
            // enabled users with the same ExternalId and configuration clash, but a disabled
            // duplicate is allowed.
            migrationBuilder.CreateIndex(
                name: "IX_SecurityUsers_ExternalId_LdapConnectionConfigurationId_IsEnabled",
                schema: "dbo",
                table: "SecurityUsers",
                columns: new[] { "ExternalId", "LdapConnectionConfigurationId", "IsEnabled" },
                unique: true,
                filter: "ExternalId IS NOT NULL AND LdapConnectionConfigurationId IS NOT NULL AND IsEnabled = 1");

            // Recreated as non-unique, so many users can now share one LDAP configuration.
            migrationBuilder.CreateIndex(
                name: "IX_SecurityUsers_LdapConnectionConfigurationId",
                schema: "dbo",
                table: "SecurityUsers",
                column: "LdapConnectionConfigurationId");

            // Creation fails if two existing configurations already share a Server and Port value.
            migrationBuilder.CreateIndex(
                name: "IX_LdapConnectionConfigurations_Server_Port",
                schema: "dbo",
                table: "LdapConnectionConfigurations",
                columns: new[] { "Server", "Port" },
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // All three indexes from Up are dropped before the old definitions are recreated.
            migrationBuilder.DropIndex(
                name: "IX_SecurityUsers_ExternalId_LdapConnectionConfigurationId_IsEnabled",
                schema: "dbo",
                table: "SecurityUsers");

            migrationBuilder.DropIndex(
                name: "IX_SecurityUsers_LdapConnectionConfigurationId",
                schema: "dbo",
                table: "SecurityUsers");

            migrationBuilder.DropIndex(
                name: "IX_LdapConnectionConfigurations_Server_Port",
                schema: "dbo",
                table: "LdapConnectionConfigurations");

            // Without IsEnabled in the key, this unique index fails to build if disabled and
            // enabled users share an ExternalId and configuration.
            migrationBuilder.CreateIndex(
                name: "IX_SecurityUsers_ExternalId_LdapConnectionConfigurationId",
                schema: "dbo",
                table: "SecurityUsers",
                columns: new[] { "ExternalId", "LdapConnectionConfigurationId" },
                unique: true,
                filter: "[ExternalId] IS NOT NULL AND [LdapConnectionConfigurationId] IS NOT NULL");

            // This allows at most one user per non-null configuration, so it fails once several
            // users reference the same configuration.
            migrationBuilder.CreateIndex(
                name: "IX_SecurityUsers_LdapConnectionConfigurationId",
                schema: "dbo",
                table: "SecurityUsers",
                column: "LdapConnectionConfigurationId",
                unique: true,
                filter: "[LdapConnectionConfigurationId] IS NOT NULL");
        }
    }
}
