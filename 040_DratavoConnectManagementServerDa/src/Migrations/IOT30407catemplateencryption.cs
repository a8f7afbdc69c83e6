using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    public partial class IOT30407catemplateencryption : Migration
    {
    }
}
