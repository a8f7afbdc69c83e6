/*
 * EF Core migration that sets the stored application config value for the key
 * 'firmwareInterpretMaxBytes' to the string '2000'.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Dratavo.IoT.ManagementServer.Database.Models;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250120181525_IOT22983")]
    public partial class IOT22983 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only an existing row is updated, so if no row has this key, none is created. Key is
            // bracket-quoted in the SQL Server style because it is a reserved word.
            migrationBuilder.Sql($"UPDATE ApplicationConfigs SET Value = '2000' WHERE [Key] = 'firmwareInterpretMaxBytes'");
        }

        /// <summary>
        /// Rolling back leaves '2000' in place, because the earlier value is not restored.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
