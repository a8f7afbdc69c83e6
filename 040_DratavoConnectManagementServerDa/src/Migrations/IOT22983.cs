/*
 * EF Core migration that sets the stored firmwareInterpretMaxBytes application setting to 2000;
 * rolling it back leaves the value unchanged.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250120181525_IOT22983")]
    public partial class IOT22983 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only an existing row with this key is updated; if none exists, nothing is inserted.
            // Brackets quote the column name Key.
            migrationBuilder.Sql(@"UPDATE ApplicationConfigs SET Value = '2000' WHERE [Key] = 'firmwareInterpretMaxBytes'");
        }

        /// <summary>
        /// Empty, so reverting keeps 2000 rather than restoring the earlier value.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
