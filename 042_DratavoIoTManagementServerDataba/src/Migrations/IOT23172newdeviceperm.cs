/*
 * Registers permission type 38 and gives every role that holds a Devices (10) grant a matching 38
 * grant derived from its Devices bits, then makes the Devices Create bit follow the Update bit.
 * Down deletes the type 38 row from Permissions.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250723174448_IOT-23172-new-device-perm")]
    public partial class IOT23172newdeviceperm : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql("INSERT INTO [dbo].[Permissions] (PermissionType) VALUES (38)");
            // A Devices level of 9 (Create and Delete) yields 1|2|8|4|2 = 15, a level of 1 yields
            // 3, and a level of 2 still gets a row with level 0.
            migrationBuilder.Sql(
                "INSERT INTO [dbo].[RolePermissions] (RoleId, PermissionType, AccessLevel)\r\n" +
                "SELECT \r\n" +
                "	RoleId, \r\n" +
                "	38/*NewDevices*/, \r\n" +
                "	(CASE WHEN ([RP].AccessLevel & 1/*Create*/) > 0 THEN (1/*Approve(Create)*/ | 2 /*Read*/) ELSE 0 END)\r\n" +
                "	|\r\n" +
                "	(CASE WHEN ([RP].AccessLevel & 8/*Delete*/) > 0 THEN (8/*Delete*/ | 4/*Reject(Update)*/ | 2 /*Read*/) ELSE 0 END)\r\n" +
                "	AS AccessLevel\r\n" +
                "FROM RolePermissions [RP]\r\n" +
                "WHERE  [RP].PermissionType = 10/*Devices*/");
            // This must run after the insert above, which reads the Create bit this step rewrites.
            // For rows with exactly one of Create or Update set, a level of 4 becomes 5 and a
            // level of 1 becomes 0.
            migrationBuilder.Sql(
                "UPDATE \r\n" +
                "	[RP]\r\n" +
                "SET\r\n" +
                "	[RP].AccessLevel = \r\n" +
                "		CASE WHEN ([RP].AccessLevel & (4/*Update*/) > 0) \r\n" +
                "		THEN [RP].AccessLevel | 1/*Create*/\r\n" +
                "		ELSE [RP].AccessLevel & ~1/*Create*/\r\n" +
                "		END\r\n" +
                "FROM [dbo].[RolePermissions]\r\n" +
                "	[RP]\r\n" +
                "WHERE\r\n" +
                "	[RP].PermissionType = 10/*Devices*/\r\n" +
                "	AND\r\n" +
                "	[RP].AccessLevel & (1/*Create*/ | 4/*Upadte*/) > 0\r\n" +
                "	AND\r\n" +
                "	NOT\r\n" +
                "	(\r\n" +
                "		[RP].AccessLevel & (1/*Create*/) > 0\r\n" +
                "		AND\r\n" +
                "		[RP].AccessLevel & (4/*Update*/) > 0\r\n" +
                "	)");
        }
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql("DELETE [dbo].[Permissions] WHERE PermissionType = 38");
        }
    }
}
