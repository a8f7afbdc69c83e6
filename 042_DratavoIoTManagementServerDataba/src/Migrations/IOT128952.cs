/*
 * An Entity Framework Core migration that drops the ExpiryDate column from dbo.FirmwareFiles on
 * upgrade and adds it back on rollback.
 */
#nullable disable

#pragma warning disable

using System;

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240819161100_IOT-12895-2")]
    public partial class IOT128952 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the column deletes every stored expiry value, and running Down later cannot
            // bring that data back.
            migrationBuilder.DropColumn(
                name: "ExpiryDate",
                table: "FirmwareFiles",
                schema: "dbo");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The column is added back as a nullable datetimeoffset so existing rows stay valid,
            // and each of those rows gets null.
            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "ExpiryDate",
                table: "FirmwareFiles",
                type: "datetimeoffset",
                nullable: true,
                schema: "dbo");
        }
    }
}
