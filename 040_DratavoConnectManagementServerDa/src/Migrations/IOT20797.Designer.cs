#nullable disable
using Dratavo.Connect.ManagementServer.Database;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240920145901_IOT-20797")]
    public partial class IOT20797 : Migration
    {
        public IOT20797()
        {
        }
    }
}
