/*
 * EF Core migration that adds two link tables, one tying saved report queries to device groups and
 * one tying them to device types. Each table holds only a pair of int ids, and both ids form its
 * key. Both foreign keys on each table cascade on delete, so link rows disappear when either side
 * is removed. The attributes tie the migration to ApplicationDbContext and give the id EF uses to
 * record that it has been applied.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations;

[DbContext(typeof(ApplicationDbContext))]
[Migration("20240527194004_IOT-18700_1")]
public partial class IOT18700_1 : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // One row per query-group pair. A query linked to three groups has three rows here.
        migrationBuilder.CreateTable(
            name: "SavedReportQueryToGroupIds",
            columns: table => new
            {
                SavedReportQueryId = table.Column<int>(type: "int", nullable: false),
                GroupId = table.Column<int>(type: "int", nullable: false)
            },
            constraints: table =>
            {
                // The composite key lets a pair be stored only once. Inserting (5, 12) twice
                // fails, while (5, 13) is a separate row.
                table.PrimaryKey("PK_dbo.SavedReportQueryToGroupIds", x => new { x.SavedReportQueryId, x.GroupId });
                // Deleting a group in dbo.DeviceGroups removes its link rows. An id change there
                // is not carried here, because updates take no action.
                table.ForeignKey(
                    name: "FK_dbo.SavedReportQueryToGroupIds_dbo.Group_GroupId",
                    column: x => x.GroupId,
                    principalTable: "DeviceGroups",
                    principalColumn: "Id",
                    principalSchema: "dbo",
                    onUpdate: ReferentialAction.NoAction,
                    onDelete: ReferentialAction.Cascade);
                // Deleting a saved query removes its rows in this table, and also its rows in the
                // device-type table below.
                table.ForeignKey(
                    name: "FK_dbo.SavedReportQueryToGroupIds_dbo.SavedReportQueries_SavedReportQueryId",
                    column: x => x.SavedReportQueryId,
                    principalTable: "SavedReportQueries",
                    principalColumn: "Id",
                    principalSchema: "dbo",
                    onUpdate: ReferentialAction.NoAction,
                    onDelete: ReferentialAction.Cascade);
            });

        // Same shape as the group table, keyed on device type ids instead.
        migrationBuilder.CreateTable(
            name: "SavedReportQueryToDeviceTypeIds",
            columns: table => new
            {
                SavedReportQueryId = table.Column<int>(type: "int", nullable: false),
                DeviceTypeId = table.Column<int>(type: "int", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_dbo.SavedReportQueryToDeviceTypeIds", x => new { x.SavedReportQueryId, x.DeviceTypeId });
                table.ForeignKey(
                    name: "FK_dbo.SavedReportQueryToDeviceTypeIds_dbo.DeviceType_DeviceTypeId",
                    column: x => x.DeviceTypeId,
                    principalTable: "DeviceTypes",
                    principalColumn: "Id",
                    principalSchema: "dbo",
                    onUpdate: ReferentialAction.NoAction,
                    onDelete: ReferentialAction.Cascade);
                // This second cascade path from SavedReportQueries mirrors the one in the group
                // table.
                table.ForeignKey(
                    name: "FK_dbo.SavedReportQueryToDeviceTypeIds_dbo.SavedReportQueries_SavedReportQueryId",
                    column: x => x.SavedReportQueryId,
                    principalTable: "SavedReportQueries",
                    principalColumn: "Id",
                    principalSchema: "dbo",
                    onUpdate: ReferentialAction.NoAction,
                    onDelete: ReferentialAction.Cascade);
            });
    }
}
