namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using Microsoft.EntityFrameworkCore.Migrations;

    public partial class IOT21623 : Migration
    {
    }
}
