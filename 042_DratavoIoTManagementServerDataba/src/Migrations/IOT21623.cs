/*
 * Copies every device's stored value for two device-specific properties into the shared
 * 'base-module#version' property, running one generated SQL batch per source property name. Down
 * is empty.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240910193633_IOT-21623")]
    public partial class IOT21623 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each source property runs as its own batch, so both sets of values are copied.
            var sql = BuildQuery("Printronix-General#device_info-program_file");
            migrationBuilder.Sql(sql);
            sql = BuildQuery("Toshiba-General#firmware_details-main_version");
            migrationBuilder.Sql(sql);
        }
        private string BuildQuery(string propId)
        {
            // Doubling single quotes keeps the name a single T-SQL string literal.
            var escapedPropId = propId?.Replace("'", "''");
            // If no property has that name, @PropID stays NULL, and "PropertyId = NULL" matches no
            // rows, so nothing is inserted.
            return  $"Declare @PropId int;" +
                    $"Declare @versionPropertyId int;" +
                    $"SELECT @PropID = ID FROM [dbo].[DeviceStateProperties] Where Name = '{escapedPropId}';" +
                    $"Select @versionPropertyId = ID  FROM [dbo].[DeviceStateProperties] Where Name = 'base-module#version';" +
                    $"Insert Into [DeviceStateValues] (PropertyId, DeviceId, [Value])" +
                    $"Select @versionPropertyId, DeviceId, [Value] From [dbo].[DeviceStateValues] Where PropertyId = @PropID";
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
