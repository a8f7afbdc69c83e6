using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.Connect.ManagementServer.Database.Migrations;

public partial class IOT12410 : Migration
{
}
