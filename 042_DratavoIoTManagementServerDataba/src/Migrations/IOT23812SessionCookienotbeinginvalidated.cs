/*
 * Entity Framework Core migration that adds a required date-and-offset column to dbo.SecurityUsers
 * in Up and removes it again in Down.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250314142543_IOT-23812-Session-Cookie-not-being-invalidated")]
    public partial class IOT23812SessionCookienotbeinginvalidated : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so SQL Server fills rows that already exist with the
            // default, which is the minimum DateTimeOffset at offset zero.
            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "LastEffectiveRoleListChange",
                schema: "dbo",
                table: "SecurityUsers",
                type: "datetimeoffset",
                nullable: false,
                defaultValueSql: "('0001-01-01T00:00:00.000+00:00')");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards any values stored in the column, and running Up again restores
            // only the default.
            migrationBuilder.DropColumn(
                name: "LastEffectiveRoleListChange",
                schema: "dbo",
                table: "SecurityUsers");
        }
    }
}
