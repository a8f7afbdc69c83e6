using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250718175622_IOT-25979-parallel-to-seq")]
    public partial class IOT25979paralleltoseq : Migration
    {
    }
}
