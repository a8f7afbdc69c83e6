using Dratavo.Connect.ManagementServer.Database;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20251202130318_IOT-7788-CertificateKeyLengthBytes")]
    public partial class IOT7788CertificateKeyLengthBytes : Migration
    {
    }
}
