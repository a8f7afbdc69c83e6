using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    public partial class IOT21409partitions : Migration
    {
    }
}
