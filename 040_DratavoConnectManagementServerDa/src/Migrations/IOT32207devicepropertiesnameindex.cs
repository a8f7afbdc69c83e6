/*
 * Entity Framework Core migration that adds a nonclustered SQL Server index on the Name column of
 * the DeviceStateProperties table, issued as raw SQL.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260728181857_IOT-32207-device-properties-name-index")]
    public partial class IOT32207devicepropertiesnameindex : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The statement names the dbo schema explicitly, so it targets that table only under
            // dbo.
            migrationBuilder.Sql("CREATE NONCLUSTERED INDEX [IX_DeviceStateProperties_Name]\r\nON [dbo].[DeviceStateProperties] ([Name])");

        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
