/*
 * Undoes this Entity Framework Core migration by dropping the two LDAP tables in the dbo schema,
 * which removes their rows along with them.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20231104002258_IOT-18294")]
    public partial class IOT18294 : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The attributes table is dropped before the connection table, so a foreign key from
            // it to the connection table would not block the second drop.
            migrationBuilder.DropTable(
                name: "LdapConfigurationAttributes",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "LdapConnectionConfigurations",
                schema: "dbo");
        }
    }
}
