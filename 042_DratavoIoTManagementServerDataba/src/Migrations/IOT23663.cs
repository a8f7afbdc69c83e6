/*
 * EF Core migration whose Up step creates a SQL Server view pairing each rule with the certificate
 * template ids referenced in its JSON actions.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.IoT.ManagementServer.Database.Migrations;

/// <inheritdoc />
[DbContext(typeof(ApplicationDbContext))]
[Migration("20250328184609_IOT-23663")]
public partial class IOT23663 : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Unpacks each action's inputs, then each input node, keeping only inputs whose id is
        // CertificateTemplateId and whose first value is an integer. For example, an input
        // {"id":"CertificateTemplateId","values":[5]} yields (RuleId, RuleName, 5), and DISTINCT
        // merges repeated pairs.
        migrationBuilder.Sql(@"CREATE VIEW [dbo].[ViewRuleCertTemplates] AS
SELECT DISTINCT
    [R].Id RuleId,
	[R].Name As RuleName,
	CertTemplateId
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
    CertTemplateId int '$.values[0]'
)
WHERE CertTemplateId IS NOT NULL AND InputId = 'CertificateTemplateId'");

    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
    }
}
