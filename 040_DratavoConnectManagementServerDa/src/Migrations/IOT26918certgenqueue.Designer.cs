#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;

    /// <inheritdoc />
    public partial class IOT26918certgenqueue : Migration
    {
    }
}
