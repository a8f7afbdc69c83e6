/*
 * Entity Framework Core migration whose Up step uses raw SQL to copy each FsApiToken certificate
 * row's own thumbprint into its root thumbprint column; Down makes no change.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20241021122412_IOT-22407")]
    public partial class IOT22407 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Rows with any other protocol keep their current root thumbprint.
            migrationBuilder.Sql(@"
                UPDATE [ConnectCertificates]
                SET [RootCertificateThumbprint] = [Thumbprint]
                WHERE [Protocol] = 'FsApiToken'
            ");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
