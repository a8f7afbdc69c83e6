using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Dratavo.Connect.ManagementServer.Database;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations {
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250120181525_IOT22983")]
    public partial class IOT22983 : Migration {
    }
}
