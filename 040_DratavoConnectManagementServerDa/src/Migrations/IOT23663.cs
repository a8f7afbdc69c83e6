/*
 * Entity Framework migration that adds a SQL Server view listing, for each rule, the certificate
 * template ids named in its stored JSON; Up issues raw SQL, so the view lives only in the
 * database.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250328184609_IOT-23663")]
    public partial class IOT23663 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // OpenJson walks each action's inputs, reading every input node's id and first value;
            // only rows with id CertificateTemplateId and a non-null value remain, and DISTINCT
            // collapses a template repeated across actions.
            migrationBuilder.Sql(
@"CREATE VIEW [dbo].[ViewRuleCertTemplates] AS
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
}
