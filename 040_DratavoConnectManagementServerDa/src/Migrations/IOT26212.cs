using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250704151438_IOT-26212")]
    public partial class IOT26212 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
            => migrationBuilder.Sql(
                """
                ALTER VIEW [dbo].[ViewRuleCertTemplates] AS
                SELECT DISTINCT
                    [R].Id RuleId,
                	[R].Name As RuleName,
                	TRY_CAST(CertTemplateId AS int) AS CertTemplateId
                FROM dbo.Rules [R]
                CROSS APPLY OpenJson([R].RuleJson, '$.actions')
                WITH
                (
                    Inputs nvarchar(max) '$.inputs' AS JSON
                )
                CROSS APPLY OpenJson(Inputs, '$') InputNode
                CROSS APPLY OpenJson(InputNode.[value], '$')
                WITH
                (
                	InputId nvarchar(max) '$.id',
                	CertTemplateId nvarchar(max) '$.values[0]'
                )
                WHERE TRY_CAST(CertTemplateId AS int) IS NOT NULL AND InputId = 'CertificateTemplateId'
                """);

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
