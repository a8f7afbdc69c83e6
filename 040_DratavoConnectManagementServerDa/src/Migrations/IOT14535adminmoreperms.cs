/*
 * Adds nineteen permission types to Permissions in Up and grants each one to every role that
 * already holds permission type 5, at that role's access level. Down deletes those role grants
 * first, then the permission rows.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250630144642_IOT-14535-admin-more-perms")]
    public partial class IOT14535adminmoreperms : Migration
    {
        /// <summary>
        /// Up and Down share this list so they touch the same types. Each value sits in its own
        /// parentheses, so the list works both as INSERT rows and as a VALUES table.
        /// </summary>
        private readonly string newPermissionValues = "(3868), (3869), (3870), (3871), (3872), (3873), (3874),(3875), (3876), (3877), (3878), (3879), (3880), (3881), (3882), (3883), (3884), (3886), (3887)";
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The permission rows are inserted before any role grant that names them.
            migrationBuilder.Sql(
                "INSERT INTO [dbo].[Permissions] (PermissionType) VALUES " + newPermissionValues,
                suppressTransaction: false
            );

            // Cross-joins each role's type 5 row with the list. A role with type 5 at access level
            // 2 gets nineteen new rows at level 2, and roles without type 5 get none.
            var sql = "INSERT INTO RolePermissions (RoleId, PermissionType, AccessLevel)\r\n" +
                "SELECT RoleId, NP.NewPermissionType, AccessLevel\r\n" +
                "FROM RolePermissions [RP]\r\n" +
                "CROSS JOIN (VALUES " + newPermissionValues + ") AS NP(NewPermissionType)\r\n" +
                "WHERE [RP].PermissionType = 5";
            migrationBuilder.Sql(sql, suppressTransaction: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // This runs before the Permissions delete, so no RolePermissions row is left naming a
            // removed type.
            var sql = "DELETE [RP] \r\n" +
                      "FROM RolePermissions [RP]\r\n" +
                      "INNER JOIN (VALUES " + newPermissionValues + ") AS NP(NewPermissionType)\r\n" +
                      "\tON [RP].PermissionType = [NP].NewPermissionType                               ";

            migrationBuilder.Sql(sql, suppressTransaction: false);

            sql = "DELETE [P] \r\n" +
                      "FROM [Permissions] [P]\r\n" +
                      "INNER JOIN (VALUES " + newPermissionValues + ") AS NP(NewPermissionType)\r\n" +
                      "\tON [P].PermissionType = [NP].NewPermissionType";

            migrationBuilder.Sql(sql, suppressTransaction: false);
        }
    }
}
