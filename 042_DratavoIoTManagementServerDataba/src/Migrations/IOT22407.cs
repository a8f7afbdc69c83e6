/*
 * Entity Framework Core migration that, on upgrade, copies each FsApiToken certificate's own
 * thumbprint into its root-certificate thumbprint column; the empty downgrade leaves those copied
 * values in place.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20241021122412_IOT-22407")]
    /// <inheritdoc />
    public partial class IOT22407 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Any value already in RootCertificateThumbprint on matching rows is overwritten,
            // while rows with other protocols are untouched.
            migrationBuilder.Sql(@"
                UPDATE [ConnectCertificates]
                SET [RootCertificateThumbprint] = [Thumbprint]
                WHERE [Protocol] = 'FsApiToken'
            ");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
