namespace Dratavo.Connect.ManagementServer.Database.Migrations;

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

/// <inheritdoc />
[DbContext(typeof(ApplicationDbContext))]
[Migration("20260122191237_IOT-27730")]
public partial class IOT27730 : Migration
{
}
