/*
 * EF Core migration that switches the current database to the SIMPLE recovery model.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#pragma warning disable SA1649

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    public partial class IOT22504setrecoverymodel : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Passing true runs this outside the migration transaction, because SQL Server rejects
            // ALTER DATABASE inside a user transaction.
            migrationBuilder.Sql($"ALTER DATABASE CURRENT SET RECOVERY SIMPLE", true);
        }

        /// <summary>
        /// Left empty, so rolling back keeps SIMPLE recovery.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {

        }
    }
}
