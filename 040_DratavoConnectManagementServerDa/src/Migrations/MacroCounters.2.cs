using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.SqlServer.Metadata;
using Dratavo.Connect.ManagementServer.Database;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20230814192052_MacroCounters")]
    public partial class MacroCounters : Migration
    {
    }
}
