/*
 * Runs an Entity Framework Core migration whose Up step calls three helpers in sequence on one
 * builder: certificate histories table, device certificates view, then truncation settings.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240224060050_IOT-18714")]
    // ReSharper disable once InconsistentNaming
    public partial class IOT18714 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Operations queue on the builder in call order, so the table step is applied before
            // the view step.
            InitCertificateHistoriesTable(migrationBuilder);
            InitDeviceCertificatesView(migrationBuilder);
            AddTruncationSettings(migrationBuilder);
        }
    }
}
