/*
 * EF Core migration that adds the ADA2AccountPool table, whose rows each hold a username, the time
 * its password was last reset, and the MdmTenant it belongs to. Up creates the table, its tenant
 * foreign key and a unique tenant-plus-username index. Down drops the table again.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20241213163715_IOT-22705")]
    public partial class IOT22705 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // All four columns are non-nullable, so every row must carry a tenant, a username and
            // a reset time.
            migrationBuilder.CreateTable(
                name: "ADA2AccountPool",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Username = table.Column<string>(type: "nvarchar(450)", maxLength: 450, nullable: false),
                    LastTimePasswordReset = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: false),
                    SourceMdmTenantId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ADA2AccountPool", x => x.Id);
                    // NoAction means deleting an MdmTenant row that still has pool rows is
                    // rejected by the database instead of cascading, so those rows must be removed
                    // first.
                    table.ForeignKey(
                        name: "FK_ADA2AccountPool_MdmTenant_SourceMdmTenantId",
                        column: x => x.SourceMdmTenantId,
                        principalTable: "MdmTenant",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.NoAction);
                });

            // A username may repeat across tenants but only once per tenant; inserting a second
            // (tenant, username) pair fails.
            migrationBuilder.CreateIndex(
                name: "IX_ADA2AccountPool_SourceMdmTenantId_Username",
                table: "ADA2AccountPool",
                columns: new[] { "SourceMdmTenantId", "Username" },
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its index, foreign key and all stored rows, so
            // rolling back loses the pool data.
            migrationBuilder.DropTable(
                name: "ADA2AccountPool");
        }
    }
}
