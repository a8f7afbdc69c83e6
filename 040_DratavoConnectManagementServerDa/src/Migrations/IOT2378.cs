using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240314164305_IOT-2378")]
    public partial class IOT2378 : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
    }
}
