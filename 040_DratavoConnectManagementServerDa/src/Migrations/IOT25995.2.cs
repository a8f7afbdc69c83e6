using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations;

/// <inheritdoc />
[DbContext(typeof(ApplicationDbContext))]
[Migration("20250704175231_IOT-25995")]
public partial class IOT25995 : Migration
{
}
