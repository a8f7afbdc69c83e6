/*
 * Switches the two foreign keys that tie SecurityGroups and SecurityUsers rows to
 * LdapConnectionConfigurations from blocking deletes to nulling the reference. Up drops each key
 * and re-adds it under the same name with ON DELETE SET NULL. Down drops them again and re-adds
 * them with NoAction. Each key is dropped before it is re-added.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20231204211504_IOT-18296-ldap3")]
    public partial class IOT18296ldap3 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // A constraint's delete rule cannot be altered in place, so the key is dropped first;
            // adding a key with the same name while the old one exists would collide.
            migrationBuilder.DropForeignKey(
                name: "FK_SecurityGroups_LdapConnectionConfigurations_LdapConnectionConfigurationId",
                schema: "dbo",
                table: "SecurityGroups");

            // Same drop as for groups, done before any add so both names are free.
            migrationBuilder.DropForeignKey(
                name: "FK_SecurityUsers_LdapConnectionConfigurations_LdapConnectionConfigurationId",
                schema: "dbo",
                table: "SecurityUsers");

            // With SetNull, deleting a configuration sets LdapConnectionConfigurationId to null in
            // every referencing group row instead of rejecting the delete; this needs the column
            // to accept null.
            migrationBuilder.AddForeignKey(
                name: "FK_SecurityGroups_LdapConnectionConfigurations_LdapConnectionConfigurationId",
                schema: "dbo",
                table: "SecurityGroups",
                column: "LdapConnectionConfigurationId",
                principalSchema: "dbo",
                principalTable: "LdapConnectionConfigurations",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull,
                onUpdate: ReferentialAction.NoAction);

            // Users get the same rule as groups, so deleting one configuration clears references
            // in both tables rather than failing on either.
            migrationBuilder.AddForeignKey(
                name: "FK_SecurityUsers_LdapConnectionConfigurations_LdapConnectionConfigurationId",
                schema: "dbo",
                table: "SecurityUsers",
                column: "LdapConnectionConfigurationId",
                principalSchema: "dbo",
                principalTable: "LdapConnectionConfigurations",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull,
                onUpdate: ReferentialAction.NoAction);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down reverses Up in the same drop-then-add order, again freeing the names first.
            migrationBuilder.DropForeignKey(
                name: "FK_SecurityGroups_LdapConnectionConfigurations_LdapConnectionConfigurationId",
                schema: "dbo",
                table: "SecurityGroups");

            migrationBuilder.DropForeignKey(
                name: "FK_SecurityUsers_LdapConnectionConfigurations_LdapConnectionConfigurationId",
                schema: "dbo",
                table: "SecurityUsers");

            // NoAction restores the stricter rule: a configuration still referenced by a group
            // cannot be deleted until that reference is cleared.
            migrationBuilder.AddForeignKey(
                name: "FK_SecurityGroups_LdapConnectionConfigurations_LdapConnectionConfigurationId",
                schema: "dbo",
                table: "SecurityGroups",
                column: "LdapConnectionConfigurationId",
                principalSchema: "dbo",
                principalTable: "LdapConnectionConfigurations",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction,
                onUpdate: ReferentialAction.NoAction);

            // Users return to the same blocking rule as groups.
            migrationBuilder.AddForeignKey(
                name: "FK_SecurityUsers_LdapConnectionConfigurations_LdapConnectionConfigurationId",
                schema: "dbo",
                table: "SecurityUsers",
                column: "LdapConnectionConfigurationId",
                principalSchema: "dbo",
                principalTable: "LdapConnectionConfigurations",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction,
                onUpdate: ReferentialAction.NoAction);
        }
    }
}
