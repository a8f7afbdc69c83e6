#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;

    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250902173358_IOT-26918-cert-gen-queue")]
    public partial class IOT26918certgenqueue : Migration
    {
    }
}
