using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.Connect.ManagementServer.Database.Migrations;

[DbContext(typeof(ApplicationDbContext))]
[Migration("20230718194318_InitialEfMigration4")]
public partial class InitialEfMigration4 : Migration
{
}
