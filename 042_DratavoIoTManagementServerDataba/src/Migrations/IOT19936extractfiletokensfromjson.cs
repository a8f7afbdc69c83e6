/*
 * Migration that adds two SQL Server views listing, per rule and per action configuration, the
 * distinct file tokens found in their JSON columns. Up creates both views with raw SQL and Down
 * drops them again.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250324151534_IOT-19936-extract-file-tokens-from-json")]
    public partial class IOT19936extractfiletokensfromjson : Migration
    {
        /// <summary>
        /// Walks each element of $.actions in RuleJson, then each input node in its inputs, and
        /// parses the first entry of values as JSON holding token and sha256Hash. A row is kept
        /// only when that entry is valid JSON and both fields are present. DISTINCT makes a token
        /// listed twice in one rule yield one row.
        /// </summary>
        private const string CreateViewRuleFileTokens = @"CREATE VIEW [dbo].[ViewRuleFileTokens] AS
SELECT DISTINCT
    [R].Id RuleId,
    FileToken
FROM dbo.Rules [R]
CROSS APPLY OpenJson([R].RuleJson, '$.actions')
WITH
(
    ActionId nvarchar(max) '$.actionId',
    Inputs nvarchar(max) '$.inputs' AS JSON
)
CROSS APPLY OpenJson(Inputs, '$') InputNode
CROSS APPLY OpenJson(InputNode.[value], '$')
WITH
(
    FileDataRaw nvarchar(max) '$.values[0]' 
)
CROSS APPLY OpenJson(FileDataRaw, '$')
WITH 
(
	FileToken nvarchar(40) '$.token',
	sha256Hash nvarchar(max) '$.sha256Hash'
)
WHERE ISJSON(FileDataRaw) > 0 AND FileToken IS NOT NULL AND sha256Hash IS NOT NULL";

        private const string DropViewRuleFileTokens = "DROP VIEW [dbo].[ViewRuleFileTokens]";

        /// <summary>
        /// Same extraction as the rule view, but the inputs are read from the root of
        /// ActionConfigurationInputs rather than from an actions array.
        /// </summary>
        private const string CreateViewActionConfigurationFileTokens = @"CREATE VIEW [dbo].[ViewActionConfigurationFileTokens] AS
SELECT DISTINCT
	[AC].Id ActionConfigurationId,
	FileToken
FROM 
	[dbo].[ActionConfiguration] [AC]
CROSS APPLY OpenJson([AC].ActionConfigurationInputs, '$')
WITH
(
	Inputs nvarchar(max) '$.inputs' AS JSON
) 
CROSS APPLY OpenJson(Inputs, '$') InputNode
CROSS APPLY OpenJson(InputNode.[value], '$')
WITH
(
    FileDataRaw nvarchar(max) '$.values[0]' 
)
CROSS APPLY OpenJson(FileDataRaw, '$')
WITH 
(
	FileToken nvarchar(40) '$.token',
	sha256Hash nvarchar(max) '$.sha256Hash'
)
WHERE ISJSON(FileDataRaw) > 0 AND FileToken IS NOT NULL AND sha256Hash IS NOT NULL";

        private const string DropViewActionConfigurationFileTokens = "DROP VIEW [dbo].[ViewActionConfigurationFileTokens]";

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each CREATE VIEW goes in its own Sql call, so each is sent as a separate command.
            migrationBuilder.Sql(CreateViewRuleFileTokens, suppressTransaction: false);
            migrationBuilder.Sql(CreateViewActionConfigurationFileTokens, suppressTransaction: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Neither view references the other, so the drop order does not matter.
            migrationBuilder.Sql(DropViewRuleFileTokens, suppressTransaction: false);
            migrationBuilder.Sql(DropViewActionConfigurationFileTokens, suppressTransaction: false);
        }
    }
}
