using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    public partial class IOT22504setrecoverymodel : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each Sql call runs as its own batch, so the database context set here may not hold
            // for later statements; the ALTER DATABASE lines name [IoT] explicitly.
            migrationBuilder.Sql("USE [IoT];");
            migrationBuilder.Sql("ALTER DATABASE [IoT] MODIFY FILE ( NAME = N'ServerAdmin_log', FILEGROWTH = 512000KB );", suppressTransaction: true);
            migrationBuilder.Sql("EXEC sp_changedbowner 'sa';"); // Application pool with the current settings already implies the DB to be owned by the SA user
            // FULL recovery keeps log records until a log backup runs, so the log grows in 512000
            // KB steps.
            migrationBuilder.Sql("ALTER DATABASE [IoT] SET RECOVERY FULL WITH NO_WAIT;", suppressTransaction: true);
            // Down is empty: rolling back leaves these settings in place.
            migrationBuilder.Sql("ALTER DATABASE [IoT] SET AUTO_SHRINK OFF WITH NO_WAIT;", suppressTransaction: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
