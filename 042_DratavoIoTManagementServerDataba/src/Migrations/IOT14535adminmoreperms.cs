/*
 * An EF Core migration that adds six permission types and grants each one to every role that
 * already holds permission type 5, copying that row's access level. Down deletes the role grants
 * first and then the permission rows.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations {
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250630144642_IOT-14535-admin-more-perms")]
    public partial class IOT14535adminmoreperms : Migration {
        /// <summary>
        /// These are SQL row constructors, shared by the INSERT VALUES list and the joined derived
        /// tables so that Up and Down act on the same six types.
        /// </summary>
        private readonly string newPermissionValues = @"(23),
(24),
(25),
(26),
(33),
(34)";

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder) {
            migrationBuilder.Sql(@"INSERT INTO [dbo].[Permissions] (PermissionType) VALUES " + newPermissionValues);

            // Each type-5 row crosses with the six values, so a role with one type-5 row gains six
            // rows.
            var sql = @"INSERT INTO RolePermissions (RoleId, PermissionType, AccessLevel)
SELECT RoleId, NP.NewPermissionType, AccessLevel
FROM RolePermissions [RP]
CROSS JOIN (VALUES " + newPermissionValues + @") AS NP(NewPermissionType)
WHERE [RP].PermissionType = 5";

            migrationBuilder.Sql(sql);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder) {
            // This deletes every grant of these types, including any that Up did not add.
            var sql = @"DELETE [RP] 
FROM RolePermissions [RP]
INNER JOIN (VALUES " + newPermissionValues + @") AS NP(NewPermissionType)
	ON [RP].PermissionType = [NP].NewPermissionType                               ";

            migrationBuilder.Sql(sql);

            sql = @"DELETE [P] 
FROM [Permissions] [P]
INNER JOIN (VALUES " + newPermissionValues + @") AS NP(NewPermissionType)
	ON [P].PermissionType = [NP].NewPermissionType";

            migrationBuilder.Sql(sql);
        }
    }
}
