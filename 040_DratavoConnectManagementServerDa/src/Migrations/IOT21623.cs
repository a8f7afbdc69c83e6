/*
 * Copies each device's stored values for two device state properties into the version property for
 * the same device, running one SQL batch per source property during the upgrade. Down is empty, so
 * reverting this migration leaves the copied rows in place.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#pragma warning disable CA1314

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240910193633_IOT-21623")]
    public partial class IOT21623 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each batch inserts rows without checking for existing ones, so a device with values
            // under both names gets version rows from both.
            var query = BuildQuery("Printronix-General#device_info-program_file");
            migrationBuilder.Sql(query);

            query = BuildQuery("Toshiba-General#firmware_details-main_version");
            migrationBuilder.Sql(query);
        }

        private string BuildQuery(string propId)
        {
            // Doubling single quotes keeps the name valid inside the SQL string literal built
            // below.
            var escapedPropId = propId?.Replace("'", "''");
            // The batch looks up the IDs of the named property and of the version property, then
            // inserts one row per existing source value with the same DeviceId and Value. If the
            // name matches no property, @PropID stays NULL and nothing is inserted.
            return "Declare @PropId int;Declare @versionPropertyId int;" +
                   $"SELECT @PropID = ID FROM [dbo].[DeviceStateProperties] Where Name = '{escapedPropId}';" +
                   "Select @versionPropertyId = ID  FROM [dbo].[DeviceStateProperties] " +
                   "Where Name = 'base-module#version';" +
                   "Insert Into [DeviceStateValues] (PropertyId, DeviceId, [Value])" +
                   "Select @versionPropertyId, DeviceId, [Value] " +
                   "From [dbo].[DeviceStateValues] " +
                   "Where PropertyId = @PropID";
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
