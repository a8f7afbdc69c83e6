using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250723033105_IOT-25825")]
    public partial class IOT25825 : Migration
    {
    }
}
#pragma warning restore CA1814 // Prefer jagged arrays over multidimensional
