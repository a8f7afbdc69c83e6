/*
 * Adds permission type 38, gives each role a type 38 grant derived from its type 10 access, then
 * makes each role's type 10 Create bit match its Update bit. The grant must run before the update,
 * because it reads the Create bit that the update changes.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250723174448_IOT-23172-new-device-perm")]
    public partial class IOT23172newdeviceperm : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The Permissions row is added first so that the RolePermissions rows inserted next
            // have a type 38 entry to refer to.
            migrationBuilder.Sql("INSERT INTO [dbo].[Permissions] (PermissionType) VALUES (38)");
            // PermissionType == 38 == NewDevice
            // PermissionType == 10 == Devices
            migrationBuilder.Sql(@"INSERT INTO [dbo].[RolePermissions] (RoleId, PermissionType, AccessLevel)
SELECT 
	RoleId, 
	38/*NewDevices*/, 
	(CASE WHEN ([RP].AccessLevel & 1/*Create*/) > 0 THEN (1/*Approve(Create)*/ | 2 /*Read*/) ELSE 0 END)
	|
	(CASE WHEN ([RP].AccessLevel & 8/*Delete*/) > 0 THEN (8/*Delete*/ | 4/*Reject(Update)*/ | 2 /*Read*/) ELSE 0 END)
	AS AccessLevel
FROM RolePermissions [RP]
WHERE  [RP].PermissionType = 10/*Devices*/");
            // This only touches rows where exactly one of Create and Update is set. For example, 4
            // becomes 5 and 1 becomes 0.
            migrationBuilder.Sql(@"UPDATE 
	[RP]
SET
	[RP].AccessLevel = 
		CASE WHEN ([RP].AccessLevel & (4/*Update*/) > 0) 
		THEN [RP].AccessLevel | 1/*Create*/
		ELSE [RP].AccessLevel & ~1/*Create*/
		END
FROM [dbo].[RolePermissions]
	[RP]
WHERE
	[RP].PermissionType = 10/*Devices*/
	AND
	[RP].AccessLevel & (1/*Create*/ | 4/*Upadte*/) > 0
	AND
	NOT
	(
		[RP].AccessLevel & (1/*Create*/) > 0
		AND
		[RP].AccessLevel & (4/*Update*/) > 0
	)");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Undoes the first statement of Up.
            migrationBuilder.Sql("DELETE [dbo].[Permissions] WHERE PermissionType = 38");
        }
    }
}
