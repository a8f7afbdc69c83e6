using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    public partial class IOT12895 : Migration
    {
    }
}
