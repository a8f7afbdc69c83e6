/*
 * Extends the SecurityUsers and SecurityGroups tables in the dbo schema so each row can point at
 * an LdapConnectionConfigurations row, and Down reverses it. Up narrows ExternalId to 256
 * characters, adds nullable DomainName and LdapConnectionConfigurationId columns, and then builds
 * filtered indexes and foreign keys on them. Down removes these in reverse dependency order. EF
 * Core runs Up when the migration is applied and Down when the database is rolled back past it.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    public partial class IOT18296ldap : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // ExternalId must shrink from nvarchar(max) before the indexes below are created,
            // because SQL Server does not allow an nvarchar(max) column as an index key. The
            // change fails if any existing value is longer than 256 characters, since SQL Server
            // refuses to truncate the data.
            migrationBuilder.AlterColumn<string>(
                name: "ExternalId",
                table: "SecurityUsers",
                type: "nvarchar(256)",
                maxLength: 256,
                schema: "dbo",
                nullable: true,
                oldClrType: typeof(string),
                oldType: "nvarchar(max)",
                oldNullable: true);

            // All four new columns are nullable, so existing rows need no default and simply get
            // NULL.
            migrationBuilder.AddColumn<string>(
                name: "DomainName",
                table: "SecurityUsers",
                type: "nvarchar(256)",
                maxLength: 256,
                schema: "dbo",
                nullable: true);

            // The foreign key for this column is added at the end of Up, once the column and its
            // index exist.
            migrationBuilder.AddColumn<int>(
                name: "LdapConnectionConfigurationId",
                table: "SecurityUsers",
                type: "int",
                schema: "dbo",
                nullable: true);

            migrationBuilder.AlterColumn<string>(
                name: "ExternalId",
                table: "SecurityGroups",
                type: "nvarchar(256)",
                maxLength: 256,
                schema: "dbo",
                nullable: true,
                oldClrType: typeof(string),
                oldType: "nvarchar(max)",
                oldNullable: true);

            migrationBuilder.AddColumn<string>(
                name: "DomainName",
                table: "SecurityGroups",
                type: "nvarchar(256)",
                maxLength: 256,
                schema: "dbo",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "LdapConnectionConfigurationId",
                table: "SecurityGroups",
                type: "int",
                schema: "dbo",
                nullable: true);

            // Together, the pair ExternalId and LdapConnectionConfigurationId is unique. The
            // filter leaves out any row where either value is NULL, so rows without a link do not
            // conflict. For example, two users with ExternalId "a" and configuration 1 are
            // rejected, while "a" with configuration 1 and "a" with configuration 2 are both
            // allowed.
            migrationBuilder.CreateIndex(
                name: "IX_SecurityUsers_ExternalId_LdapConnectionConfigurationId",
                table: "SecurityUsers",
                columns: new[] { "ExternalId", "LdapConnectionConfigurationId" },
                schema: "dbo",
                unique: true,
                filter: "[ExternalId] IS NOT NULL AND [LdapConnectionConfigurationId] IS NOT NULL");

            // Because this index is unique, a configuration id can appear on at most one non-null
            // SecurityUsers row. The filter leaves any number of rows with NULL.
            migrationBuilder.CreateIndex(
                name: "IX_SecurityUsers_LdapConnectionConfigurationId",
                table: "SecurityUsers",
                column: "LdapConnectionConfigurationId",
                schema: "dbo",
                unique: true,
                filter: "[LdapConnectionConfigurationId] IS NOT NULL");

            // This applies the same uniqueness rule to groups: ExternalId must be unique within
            // one configuration, and rows with a NULL in either column are ignored.
            migrationBuilder.CreateIndex(
                name: "IX_SecurityGroups_ExternalId_LdapConnectionConfigurationId",
                table: "SecurityGroups",
                columns: new[] { "ExternalId", "LdapConnectionConfigurationId" },
                schema: "dbo",
                unique: true,
                filter: "[ExternalId] IS NOT NULL AND [LdapConnectionConfigurationId] IS NOT NULL");

            // This groups index is not unique, so many groups may share one configuration id. It
            // still skips NULLs to keep the index small.
            migrationBuilder.CreateIndex(
                name: "IX_SecurityGroups_LdapConnectionConfigurationId",
                table: "SecurityGroups",
                column: "LdapConnectionConfigurationId",
                schema: "dbo",
                filter: "[LdapConnectionConfigurationId] IS NOT NULL");

            // No onDelete action is passed, so EF Core uses NoAction. Deleting a configuration
            // that users or groups still reference then fails instead of cascading.
            migrationBuilder.AddForeignKey(
                name: "FK_SecurityGroups_LdapConnectionConfigurations_LdapConnectionConfigurationId",
                table: "SecurityGroups",
                column: "LdapConnectionConfigurationId",
                principalTable: "LdapConnectionConfigurations",
                schema: "dbo",
                principalSchema: "dbo",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_SecurityUsers_LdapConnectionConfigurations_LdapConnectionConfigurationId",
                table: "SecurityUsers",
                column: "LdapConnectionConfigurationId",
                principalTable: "LdapConnectionConfigurations",
                schema: "dbo",
                principalSchema: "dbo",
                principalColumn: "Id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign keys are dropped first, because they depend on the
            // LdapConnectionConfigurationId columns that are removed further down.
            migrationBuilder.DropForeignKey(
                name: "FK_SecurityGroups_LdapConnectionConfigurations_LdapConnectionConfigurationId",
                table: "SecurityGroups",
                schema: "dbo");

            migrationBuilder.DropForeignKey(
                name: "FK_SecurityUsers_LdapConnectionConfigurations_LdapConnectionConfigurationId",
                table: "SecurityUsers",
                schema: "dbo");

            // The indexes have to go before their columns are dropped, and before ExternalId is
            // widened back to nvarchar(max), which cannot be an index key.
            migrationBuilder.DropIndex(
                name: "IX_SecurityUsers_ExternalId_LdapConnectionConfigurationId",
                table: "SecurityUsers",
                schema: "dbo");

            migrationBuilder.DropIndex(
                name: "IX_SecurityUsers_LdapConnectionConfigurationId",
                table: "SecurityUsers",
                schema: "dbo");

            migrationBuilder.DropIndex(
                name: "IX_SecurityGroups_ExternalId_LdapConnectionConfigurationId",
                table: "SecurityGroups",
                schema: "dbo");

            migrationBuilder.DropIndex(
                name: "IX_SecurityGroups_LdapConnectionConfigurationId",
                table: "SecurityGroups",
                schema: "dbo");

            // Dropping the columns discards any DomainName and configuration links stored while
            // the migration was applied.
            migrationBuilder.DropColumn(
                name: "DomainName",
                table: "SecurityUsers",
                schema: "dbo");

            migrationBuilder.DropColumn(
                name: "LdapConnectionConfigurationId",
                table: "SecurityUsers",
                schema: "dbo");

            migrationBuilder.DropColumn(
                name: "DomainName",
                table: "SecurityGroups",
                schema: "dbo");

            migrationBuilder.DropColumn(
                name: "LdapConnectionConfigurationId",
                table: "SecurityGroups",
                schema: "dbo");

            // Widening back to nvarchar(max) loses no data, since every current value already fits
            // in 256 characters.
            migrationBuilder.AlterColumn<string>(
                name: "ExternalId",
                table: "SecurityUsers",
                type: "nvarchar(max)",
                schema: "dbo",
                nullable: true,
                oldClrType: typeof(string),
                oldType: "nvarchar(256)",
                oldMaxLength: 256,
                oldNullable: true);

            migrationBuilder.AlterColumn<string>(
                name: "ExternalId",
                table: "SecurityGroups",
                type: "nvarchar(max)",
                schema: "dbo",
                nullable: true,
                oldClrType: typeof(string),
                oldType: "nvarchar(256)",
                oldMaxLength: 256,
                oldNullable: true);
        }
    }
}
