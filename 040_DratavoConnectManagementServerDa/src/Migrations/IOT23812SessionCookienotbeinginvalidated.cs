/*
 * EF Core migration for ApplicationDbContext: Up adds a required timestamp column
 * LastEffectiveRoleListChange to dbo.SecurityUsers, and Down drops it again.
 */
using System;

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

using Dratavo.Connect.ManagementServer.Database;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250314142543_IOT-23812-Session-Cookie-not-being-invalidated")]
    public partial class IOT23812SessionCookienotbeinginvalidated : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is non-nullable, the SQL default fills existing rows with the
            // earliest DateTimeOffset value at offset zero, so adding it to a populated table
            // succeeds.
            migrationBuilder.AddColumn<DateTimeOffset>(
                    name: "LastEffectiveRoleListChange",
                    table: "SecurityUsers",
                    type: "datetimeoffset",
                    nullable: false,
                    schema: "dbo",
                    defaultValueSql: "('0001-01-01T00:00:00.000+00:00')");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards all stored values, and re-running Up restores only the
            // default.
            migrationBuilder.DropColumn(
                    name: "LastEffectiveRoleListChange",
                    table: "SecurityUsers",
                    schema: "dbo");
        }
    }
}
