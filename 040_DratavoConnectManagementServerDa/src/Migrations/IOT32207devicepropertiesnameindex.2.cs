using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260728181857_IOT-32207-device-properties-name-index")]
    public partial class IOT32207devicepropertiesnameindex : Migration
    {
    }
}
