/*
 * Entity Framework Core migration that switches the connected SQL Server database to the simple
 * recovery model.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.IoT.ManagementServer.Database.Migrations;

[DbContext(typeof(ApplicationDbContext))]
[Migration("20241024173121_IOT-22504-set-recovery-model")]
public partial class IOT22504setrecoverymodel : Migration
{
  protected override void Up(MigrationBuilder migrationBuilder)
  {
    // The true argument suppresses the migration transaction, because SQL Server rejects ALTER
    // DATABASE inside a user transaction.
    migrationBuilder.Sql("ALTER DATABASE CURRENT SET RECOVERY SIMPLE", true);
  }

  /// <summary>
  /// Empty, so rolling back keeps the simple recovery model.
  /// </summary>
  protected override void Down(MigrationBuilder migrationBuilder)
  {
  }
}
