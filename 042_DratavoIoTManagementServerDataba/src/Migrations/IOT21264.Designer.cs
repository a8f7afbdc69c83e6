using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240822180314_IOT-21264")]
    public partial class IOT21264 : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
    }
}
