/*
 * Defines an Entity Framework Core migration step that creates a join table linking saved report
 * queries to devices. The table has a two-column primary key and cascading foreign keys to both
 * parent tables.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    public partial class IOT18700_1 : Migration
    {
        public IOT18700_1() : base()
        {
        }

        /// <summary>
        /// Only adds a create-table operation to the given builder, which applies it when the
        /// migration runs.
        /// </summary>
        private static void CreateSavedReportQueryToDeviceIdsTable(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "SavedReportQueryToDeviceIds",
                columns: table => new
                {
                    SavedReportQueryId = table.Column<long>(type: "bigint", nullable: false),
                    DeviceId = table.Column<long>(type: "bigint", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key allows each query and device pair only once, so inserting
                    // the same pair twice fails.
                    table.PrimaryKey("PK_dbo.SavedReportQueryToDeviceIds", x => new { x.SavedReportQueryId, x.DeviceId });
                    // Deleting a device removes every link row that names it.
                    table.ForeignKey(
                        name: "FK_dbo.SavedReportQueryToDeviceIds_dbo.Device_DeviceId",
                        column: x => x.DeviceId,
                        principalTable: "Devices",
                        principalColumn: "Id",
                        principalSchema: "dbo",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a saved report query removes all of its device links.
                    table.ForeignKey(
                        name: "FK_dbo.SavedReportQueryToDeviceIds_dbo.SavedReportQueries_SavedReportQueryId",
                        column: x => x.SavedReportQueryId,
                        principalTable: "SavedReportQueries",
                        principalColumn: "Id",
                        principalSchema: "dbo",
                        onDelete: ReferentialAction.Cascade);
                });
        }
    }
}
