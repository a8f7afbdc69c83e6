/*
 * Seeds the Settings table with one row, MetatransactionTimeoutConfig, holding a JSON timeout when
 * this EF Core migration is applied.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Dratavo.Connect.ManagementServer.Database;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240123024551_IOT-18204-Metatransaction")]
    public partial class IOT18204Metatransaction : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The doubled quotes in this verbatim string each become one quote, so the stored Json
            // is {"timeoutValueInMs":600000}, which is 600000 / 60000 = 10 minutes.
            string sql = @"
                INSERT INTO [dbo].[Settings] ([Name], [Json]) VALUES (N'MetatransactionTimeoutConfig', N'{""timeoutValueInMs"":600000}')
                ";
            migrationBuilder.Sql(sql.Replace("\"", "\""));
        }

        /// <summary>
        /// Down is empty, so rolling back leaves the seeded Settings row in place.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
