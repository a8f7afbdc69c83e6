namespace Dratavo.Connect.ManagementServer.Database.Migrations;

using Microsoft.EntityFrameworkCore.Migrations;

public partial class IOT16806 : Migration
{
}
