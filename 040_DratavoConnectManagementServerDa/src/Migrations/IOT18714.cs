/*
 * Defines an Entity Framework Core migration for ApplicationDbContext whose Up step calls three
 * helper methods in turn.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240224060050_IOT-18714")]
    public partial class IOT18714 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // MigrationBuilder keeps operations in the order they are added, so these calls run
            // against the database in this order.
            InitCertificateHistoriesTable(migrationBuilder);
            InitDeviceCertificatesView(migrationBuilder);
            AddTruncationSettings(migrationBuilder);
        }
    }
 }
