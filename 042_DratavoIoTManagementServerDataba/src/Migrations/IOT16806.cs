using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20231129170819_IOT-16806")]
    public partial class IOT16806 : Migration
    {
    }
}
