using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    public partial class InitialMigration3 : Migration
    {
        /// <inheritdoc />
        protected override void Down([NotNull] MigrationBuilder migrationBuilder)
        {
        }
    }
}
