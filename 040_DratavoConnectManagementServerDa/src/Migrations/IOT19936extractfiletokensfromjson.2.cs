using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
  /// <inheritdoc />
  [DbContext(typeof(ApplicationDbContext))]
  [Migration("20250324151534_IOT-19936-extract-file-tokens-from-json")]
  public partial class IOT19936extractfiletokensfromjson : Migration
  {
  }
}
