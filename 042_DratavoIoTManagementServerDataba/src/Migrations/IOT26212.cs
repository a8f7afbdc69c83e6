/*
 * Redefines the ViewRuleCertTemplates view so it pairs each rule with the integer certificate
 * template ids found in its JSON actions; Up replaces the view with raw SQL.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250704151438_IOT-26212")]
    public partial class IOT26212 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Walks each action's inputs and keeps entries whose id is 'CertificateTemplateId' and
            // whose first value casts to int; DISTINCT merges repeated rule and template pairs.
            migrationBuilder.Sql(@"ALTER VIEW [dbo].[ViewRuleCertTemplates] AS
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
WHERE TRY_CAST(CertTemplateId AS int) IS NOT NULL AND InputId = 'CertificateTemplateId'", false);

        }

        /// <summary>
        /// Left empty, so rolling back keeps the altered view definition.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
