/*
 * Entity Framework Core migration that adds a required bit column IsAggregatable to the Object
 * table, and drops it again when rolled back.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20241009230346_IOT-21409-aggregatable")]
    public partial class IOT21409aggregatable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The false default fills the column in rows that already exist, which a non-nullable
            // column needs.
            migrationBuilder.AddColumn<bool>(
                name: "IsAggregatable",
                table: "Object",
                type: "bit",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards every stored IsAggregatable value, so reapplying Up resets
            // every row to false.
            migrationBuilder.DropColumn(
                name: "IsAggregatable",
                table: "Object");
        }
    }
}
