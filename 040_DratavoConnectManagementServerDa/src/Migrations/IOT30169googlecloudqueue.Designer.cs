using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    public partial class IOT30169googlecloudqueue : Migration
    {
    }
}
