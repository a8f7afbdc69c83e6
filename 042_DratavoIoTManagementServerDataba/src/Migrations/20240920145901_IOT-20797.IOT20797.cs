/*
 * Moves each role's permission-type-0 grants onto types 28 to 32, then removes type 0 from both
 * tables. Each new type is added to Permissions before its RolePermissions copies are made, and
 * Down makes no changes.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240920145901_IOT-20797")]
    public class IOT20797 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The bounds are inclusive, so the loop runs five times (28, 29, 30, 31, 32).
            for (int i = 28; i <= 32; i++)
            {
                string sQuery1 =
                         $"INSERT INTO Permissions VALUES ({i});";

                migrationBuilder.Sql(sQuery1);

                // Each copy keeps the AccessLevel and RoleId of a type-0 row.
                string sQuery2 =
                    $"\r\nINSERT INTO RolePermissions (AccessLevel, PermissionType, RoleId)\r\nSELECT AccessLevel, {i}, RoleId\r\nFROM RolePermissions\r\nWHERE PermissionType=0;";

                migrationBuilder.Sql(sQuery2);
            }

            // The deletes run only after every copy has been made, since the copies read the
            // type-0 rows.
            string sQuery3 =
                 "DELETE FROM RolePermissions WHERE PermissionType=0;";

            migrationBuilder.Sql(sQuery3);

            string sQuery4 =
                "DELETE FROM Permissions Where PermissionType=0;";

            migrationBuilder.Sql(sQuery4);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
