namespace Dratavo.IoT.ManagementServer.Database.Migrations;

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

[DbContext(typeof(ApplicationDbContext))]
[Migration("20240613212348_IOT-14685")]
public partial class IOT14685 : Migration
{
}
