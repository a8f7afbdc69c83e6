/*
 * An Entity Framework Core migration that seeds a configuration row giving the certificate
 * auto-deploy check interval as 5 minutes, and deletes that row on rollback.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;


namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260914200604_IOT-32219-CertificateAutoDeployCheckInterval")]
    public partial class IOT32219CertificateAutoDeployCheckInterval : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The IF NOT EXISTS guard keeps any row already stored under this key, with its
            // current value, instead of inserting a second row.
            migrationBuilder.Sql(@"IF NOT EXISTS (
    SELECT 1
    FROM [dbo].[ApplicationConfigs]
    WHERE [Key] = 'certificateAutoDeployCheckIntervalMinutes'
)
BEGIN
    INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value])
    VALUES ('certificateAutoDeployCheckIntervalMinutes', '5')
END");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Deletes by key alone, so rolling back also removes a row that existed before Up ran.
            migrationBuilder.Sql(@"DELETE FROM [dbo].[ApplicationConfigs]
WHERE [Key] = 'certificateAutoDeployCheckIntervalMinutes'");
        }
    }
}
