/*
 * Moves saved report queries' comma-separated device, device-type and group id lists into three
 * link tables, one row per query and id. Up first creates the tables and their indexes, then fills
 * each table from SavedReportQueryDevices with raw SQL. The inserts must run after CreateTable,
 * because they write into the new tables. Down drops the three tables and does not touch the
 * source columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240527194004_IOT-18700_1")]
    public class IOT18700_1 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The composite primary key allows each pair of query and id only once and orders rows
            // by query id, which serves lookups by query; the same shape is used for all three
            // tables.
            migrationBuilder.CreateTable(
                name: "SavedReportQueryToDeviceIds",
                schema: "dbo",
                columns: table => new
                {
                    SavedReportQueryId = table.Column<int>(type: "int", nullable: false),
                    DeviceId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SavedReportQueryDeviceIds", x => new { x.SavedReportQueryId, x.DeviceId });
                });

            migrationBuilder.CreateTable(
                name: "SavedReportQueryToDeviceTypeIds",
                schema: "dbo",
                columns: table => new
                {
                    SavedReportQueryId = table.Column<int>(type: "int", nullable: false),
                    DeviceTypeId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SavedReportQueryDeviceTypeIds", x => new { x.SavedReportQueryId, x.DeviceTypeId });
                });

            migrationBuilder.CreateTable(
                name: "SavedReportQueryToGroupIds",
                schema: "dbo",
                columns: table => new
                {
                    SavedReportQueryId = table.Column<int>(type: "int", nullable: false),
                    GroupId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SavedReportQueryGroupIds", x => new { x.SavedReportQueryId, x.GroupId });
                });

            // The key leads with SavedReportQueryId, so these separate indexes serve lookups that
            // start from a device, device type or group.
            migrationBuilder.CreateIndex(
                name: "IX_SavedReportQueryToDeviceIds_DeviceId",
                schema: "dbo",
                table: "SavedReportQueryToDeviceIds",
                column: "DeviceId");

            migrationBuilder.CreateIndex(
                name: "IX_SavedReportQueryToDeviceTypeIds_DeviceTypeId",
                schema: "dbo",
                table: "SavedReportQueryToDeviceTypeIds",
                column: "DeviceTypeId");

            migrationBuilder.CreateIndex(
                name: "IX_SavedReportQueryToGroupIds_GroupId",
                schema: "dbo",
                table: "SavedReportQueryToGroupIds",
                column: "GroupId");

            // The list is wrapped in brackets to form a JSON array, so GroupIds "3,7" becomes
            // "[3,7]" and OPENJSON yields rows 3 and 7. An empty list gives "[]", and a NULL list
            // makes the whole string NULL; both yield no rows. The inner join drops ids with no
            // matching DeviceGroups row. The INSERT has no column list, so the select order must
            // match the table's column order. An id repeated within one list would break the
            // primary key and fail the statement.
            string sql = @"
            INSERT INTO SavedReportQueryToGroupIds
            SELECT
                SR.SavedReportQueryId,
                JD.GroupId 
            FROM SavedReportQueryDevices SR
            CROSS APPLY
                OPENJSON('[' + SR.GroupIds + ']') WITH(GroupId int '$') AS JD 
                Inner Join DeviceGroups ON JD.GroupId = DeviceGroups.Id
            ";

            migrationBuilder.Sql(sql);

            // Uses the same pattern for DeviceIds, keeping only ids that exist in Devices.
            sql = @"
            INSERT INTO SavedReportQueryToDeviceIds
            SELECT
                SR.SavedReportQueryId,
                JD.DeviceId
            FROM SavedReportQueryDevices SR
            CROSS APPLY
                OPENJSON('[' + SR.DeviceIds + ']') WITH(DeviceId int '$') AS JD 
                Inner Join Devices ON JD.DeviceId = Devices.Id
            ";

            migrationBuilder.Sql(sql);

            // Uses the same pattern for DeviceTypeIds, keeping only ids present in DeviceTypes.
            sql = @"
            INSERT INTO SavedReportQueryToDeviceTypeIds
            SELECT
                SR.SavedReportQueryId,
                JD.DeviceTypeId 
            FROM SavedReportQueryDevices SR
            CROSS APPLY
                OPENJSON('[' + SR.DeviceTypeIds + ']') WITH(DeviceTypeId int '$') AS JD 
                Inner Join DeviceTypes ON JD.DeviceTypeId = DeviceTypes.Id
            ";

            migrationBuilder.Sql(sql);
        }

        /// <summary>
        /// Dropping the tables also drops their indexes and the rows copied into them.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "SavedReportQueryToDeviceIds",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "SavedReportQueryToDeviceTypeIds",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "SavedReportQueryToGroupIds",
                schema: "dbo");
        }
    }
}
