/*
 * Adds a Google Cloud logger configuration, as JSON, to the application config table the first
 * time the migration runs, and leaves any existing entry under that key unchanged.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Dratavo.Connect.ManagementServer.Database.Migrations;

[DbContext(typeof(ApplicationDbContext))]
[Migration("20260318150917_IOT-30201-google-cloud-logger")]
public partial class IOT30201googlecloudlogger : Migration
{
    /// <summary>
    /// The IF NOT EXISTS guard makes a rerun against a database that already holds the key insert
    /// nothing.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The stored value is a one-entry JSON array whose file sink rolls by size, not time, and
        // keeps five files.
        migrationBuilder.Sql(
"IF NOT EXISTS (SELECT * FROM [dbo].[ApplicationConfigs] WHERE [Key] = 'externalIntegrationLoggerConfigurationsJson')\r\nBEGIN\r\n  INSERT INTO [dbo].[ApplicationConfigs]([Key],[Value])\r\n  VALUES ('externalIntegrationLoggerConfigurationsJson', '[{\"ExternalIntegrationLoggerType\":\"GoogleCloud\",\"MinimumLevel\":\"Debug\",\"Using\":[\"Serilog.Enrichers.ShortTypeName\"],\"Enrich\":[\"FromLogContext\",\"WithShortTypeName\"],\"WriteTo\":[{\"Name\":\"File\",\"Args\":{\"path\":\"%PROGRAMDATA%\\\\DRATAVO\\\\Connect\\\\Logs\\\\ManagementServerIntegration-GoogleCloud.log\",\"fileSizeLimitBytes\":104857600,\"rollOnFileSizeLimit\":true,\"retainedFileCountLimit\":5,\"rollingInterval\":\"Infinite\",\"outputTemplate\":\"{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level:u5}] {ShortTypeName} - {Message:lj}{NewLine}{Exception}\"}}]}]')\r\nEND",
            suppressTransaction: false);
    }

    /// <summary>
    /// Empty, so rolling back keeps the inserted row.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder)
    {
    }
}
