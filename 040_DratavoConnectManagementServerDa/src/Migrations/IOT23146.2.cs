using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Dratavo.Connect.ManagementServer.Database;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations {
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250623174258_IOT-23146")]
    public partial class IOT23146 : Migration {
    }
}
