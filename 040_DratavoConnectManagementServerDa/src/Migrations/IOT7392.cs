/*
 * Seeds one Settings row holding the default JSON for file-store file removal: no expiration or
 * delay days, auto-removal mode 0. Down is empty, so a rollback leaves the row in place.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240404155127_IOT-7392")]
    public partial class IOT7392 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // In this verbatim string each doubled quote becomes a single quote, so the Json
            // column receives valid JSON.
            const string fileStoreFileRemovalConfig = @"
                INSERT INTO [dbo].[Settings] ([Name], [Json]) VALUES (N'FileStoreFileRemovalConfig', N'{""fileExpirationPeriodDays"":null,""fileStoreFileAutoRemovalMode"":0,""fileRemovalDelayDays"":null}')
                ";

            migrationBuilder.Sql(fileStoreFileRemovalConfig.Replace("\"", "\""));
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
