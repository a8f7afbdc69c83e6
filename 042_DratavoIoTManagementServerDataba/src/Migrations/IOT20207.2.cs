/*
 * EF Core migration that only defines Up: it drops two stored procedures through a guarded helper,
 * adds columns to the Languages and AgentApplicationVersions tables, and changes the nullability
 * and identity settings of existing columns. Order matters at the end, where NULLs in two columns
 * are backfilled with raw SQL before those columns become NOT NULL. The helpers emit T-SQL strings
 * with the names interpolated directly, so the migration targets SQL Server.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Dratavo.IoT.ManagementServer.Database.Context;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <summary>
    /// EF Core finds this migration through the context type and sorts it among the others by the
    /// ID string, whose leading timestamp fixes where it runs.
    /// </summary>
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240429140829_IOT-20207")]
    public class IOT20207 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Step 0: Drop dependent stored procedure
            DropIfExists(migrationBuilder, "DeviceFilter.Table_CountDevices");
            // Each helper call only drops the procedure when it exists, so a database that never
            // had it does not fail here.
            DropIfExists(migrationBuilder, "DeviceFilter.Table_GetDevices");
            
            // Step 1: CompatibleApplications and InteropVersion are kept: steps 5 and 6 fill and
            // alter them.

            // Step 2: Add new columns
            migrationBuilder.AddColumn<string>(
                name: "AlternativeNames",
                schema: "Maintenance.AdminPortal",
                table: "Languages",
                type: "nvarchar(max)",
                nullable: false,
                defaultValue: "");

            // Added as nullable with no default, so every existing row gets NULL here.
            migrationBuilder.AddColumn<DateTime>(
                name: "CreatedOn",
                schema: "Applications",
                table: "AgentApplicationVersions",
                type: "datetime2",
                nullable: true);

            // Chunk columns on versions are bigint, while the matching columns on
            // AgentApplications stay int.
            migrationBuilder.AddColumn<long>(
                name: "FileStoreChunkSize",
                schema: "Applications",
                table: "AgentApplicationVersions",
                type: "bigint",
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "FileStoreChunkTotal",
                schema: "Applications",
                table: "AgentApplicationVersions",
                type: "bigint",
                nullable: true);
            
            // Step 3: Alter existing columns
            migrationBuilder.AlterColumn<Guid>(
                name: "AgentApplicationVersionId",
                schema: "Applications",
                table: "AgentApplicationVersions",
                type: "uniqueidentifier",
                nullable: false,
                oldClrType: typeof(Guid),
                oldType: "uniqueidentifier")
                .OldAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // Relaxing to nullable needs no data change, since every existing int value still
            // fits.
            migrationBuilder.AlterColumn<int>(
                name: "FileStoreChunkTotal",
                schema: "Applications",
                table: "AgentApplications",
                type: "int",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "int");

            migrationBuilder.AlterColumn<int>(
                name: "FileStoreChunkSize",
                schema: "Applications",
                table: "AgentApplications",
                type: "int",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "int");

            // Handling migration for table [Applications].[AgentApplicationVersions]
            // Step 5: Ensure no null values before setting NOT NULL constraint
            migrationBuilder.Sql("UPDATE [Applications].[AgentApplicationVersions] SET [CompatibleApplications] = '{}' WHERE [CompatibleApplications] IS NULL;");
            // The NOT NULL changes below would fail on any row still NULL, and their defaults
            // apply only to later inserts, so existing rows are filled first with the same values,
            // '{}' and 1.
            migrationBuilder.Sql("UPDATE [Applications].[AgentApplicationVersions] SET [InteropVersion] = 1 WHERE [InteropVersion] IS NULL;");

            // Step 6: Alter the columns to NOT NULL
            migrationBuilder.AlterColumn<string>(
                name: "CompatibleApplications",
                schema: "Applications",
                table: "AgentApplicationVersions",
                type: "nvarchar(max)",
                nullable: false,
                defaultValue: "{}",
                oldClrType: typeof(string),
                oldType: "nvarchar(max)",
                oldNullable: true);

            // The default of 1 matches the backfill above, so older and newer rows share one
            // value.
            migrationBuilder.AlterColumn<int>(
                name: "InteropVersion",
                schema: "Applications",
                table: "AgentApplicationVersions",
                type: "int",
                nullable: false,
                defaultValue: 1,
                oldClrType: typeof(int),
                oldType: "int",
                oldNullable: true);
        }

        /// <summary>
        /// The schema argument is used both as the OBJECT_ID target and as the ALTER TABLE target,
        /// so it must name the table itself, for example "Applications.AgentApplications".
        /// </summary>
        private void DropColumnIfExists(MigrationBuilder migrationBuilder, string schema, string columnName) 
        {
            migrationBuilder.Sql($@"
            IF EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID(N'{schema}') AND name = '{columnName}')
            BEGIN
                ALTER TABLE {schema} DROP COLUMN [{columnName}];
            END");
        }

        // Additional helper for dropping procedures
        private void DropIfExists(MigrationBuilder migrationBuilder, string name)
        {
            // OBJECT_ID with type 'P' is non-NULL only for a stored procedure of that name;
            // "DeviceFilter.Table_GetDevices" becomes IF
            // OBJECT_ID('DeviceFilter.Table_GetDevices', 'P') IS NOT NULL DROP PROCEDURE
            // DeviceFilter.Table_GetDevices.
            migrationBuilder.Sql($@"
            IF OBJECT_ID('{name}', 'P') IS NOT NULL
                DROP PROCEDURE {name}");
        }
    }
}
