using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <summary>
    /// Migration entity for IOT-18715
    /// </summary>
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240408220722_IOT-18715")]
    public partial class IOT18715 : Migration
    {
        /// <summary>
        /// Defines what steps should be taken into account to upgrade database from previous version
        /// </summary>
        /// <param name="migrationBuilder">migration builder</param>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable so existing template rows need no default value and the column can be added
            // to a populated table; null means no expiry period is stored for that template.
            migrationBuilder.AddColumn<int>(
                name: "ExpiryPeriodHours",
                table: "CertificateTemplates",
                type: "int",
                schema: "dbo",
                nullable: true);
        }

        /// <summary>
        /// Defines what steps should be taken into account to rollback to previous database version
        /// </summary>
        /// <param name="migrationBuilder">migration builder</param>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any expiry periods stored since the upgrade; they are
            // not restored by upgrading again.
            migrationBuilder.DropColumn("ExpiryPeriodHours", "CertificateTemplates", "dbo");
        }
    }
}
