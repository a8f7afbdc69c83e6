#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;

    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260219150940_IOT-29863")]
    public partial class IOT29863 : Migration
    {
    }
}
