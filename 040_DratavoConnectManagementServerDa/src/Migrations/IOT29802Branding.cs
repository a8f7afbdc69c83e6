using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.Connect.ManagementServer.Database.Migrations;

[DbContext(typeof(ApplicationDbContext))]
[Migration("20260504184832_IOT-29802-Branding")]
public partial class IOT29802Branding : Migration
{
}
