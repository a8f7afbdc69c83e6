using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250923214442_IOT-27566-reindexing-timeout-config")]
    public partial class IOT27566reindexingtimeoutconfig : Migration
    {
    }
}
