/*
 * Changes what happens to security groups and users when the LDAP connection configuration they
 * point to is deleted. Up rebuilds both foreign keys so that such a delete sets their
 * LdapConnectionConfigurationId to null, and Down rebuilds them with NoAction again. Each key is
 * dropped before it is re-added because the new constraint reuses the same name.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations;

public partial class IOT18296ldap3 : Migration
{
    /// <summary>
    /// Needs LdapConnectionConfigurationId to allow null in both tables, since SetNull writes null
    /// into referencing rows.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Both keys must be dropped first; adding a constraint whose name is still in use would
        // fail.
        migrationBuilder.DropForeignKey(
            name: "FK_SecurityGroups_LdapConnectionConfigurations_LdapConnectionConfigurationId",
            table: "SecurityGroups",
            schema: "dbo");

        migrationBuilder.DropForeignKey(
            name: "FK_SecurityUsers_LdapConnectionConfigurations_LdapConnectionConfigurationId",
            table: "SecurityUsers",
            schema: "dbo");

        // After this, deleting configuration Id 5 leaves every group that referenced 5 in place
        // with a null LdapConnectionConfigurationId.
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

    /// <summary>
    /// Reverses Up in the same drop-then-add order, restoring the earlier delete rule on both keys.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropForeignKey(
            name: "FK_SecurityGroups_LdapConnectionConfigurations_LdapConnectionConfigurationId",
            schema: "dbo",
            table: "SecurityGroups");

        migrationBuilder.DropForeignKey(
            name: "FK_SecurityUsers_LdapConnectionConfigurations_LdapConnectionConfigurationId",
            schema: "dbo",
            table: "SecurityUsers");

        // With NoAction, deleting a configuration that any group or user still references is
        // rejected, so those rows must be cleared or repointed first.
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
