/*
 * Replaces permission type 0 with types 28 through 32: each new type gets a Permissions row and a
 * copy of every type 0 RolePermissions row, then the type 0 rows are removed.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations;

public partial class IOT20797 : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        string insertCommand;
        // Runs five times, for i = 28 to 32, so a role holding one type 0 row ends up with five
        // rows, one per new type, each keeping its AccessLevel.
        for (int i = 28; i <= 32; i++)
        {
            insertCommand = $"INSERT INTO Permissions VALUES ({i});";
            migrationBuilder.Sql(insertCommand);

            //Cloning the 'Applet' records and adding cloned data with correct permission type
            string cloneCommand = $@"
INSERT INTO RolePermissions (AccessLevel, PermissionType, RoleId)
SELECT AccessLevel, {i}, RoleId
FROM RolePermissions
WHERE PermissionType=0;";
            migrationBuilder.Sql(cloneCommand);
        }

        //Deleting the old applet RolePermission records
        string deleteRolePermissionsCommand = "DELETE FROM RolePermissions WHERE PermissionType=0;";
        // The deletes come after the loop because each clone selects the type 0 rows that these
        // commands remove.
        migrationBuilder.Sql(deleteRolePermissionsCommand);

        //Deleting old applet Permission record
        string deletePermissionsCommand = "DELETE FROM Permissions Where PermissionType=0;";
        migrationBuilder.Sql(deletePermissionsCommand);

    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
    }
}
