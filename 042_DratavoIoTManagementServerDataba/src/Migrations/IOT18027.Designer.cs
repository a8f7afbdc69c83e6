using Microsoft.EntityFrameworkCore.Infrastructure;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Microsoft.EntityFrameworkCore.Migrations.Migration("20230829162823_IOT-18027")]
    public partial class IOT18027 : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
    }
}
