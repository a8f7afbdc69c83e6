/*
 * Adds, as an Entity Framework Core migration, two SQL Server views that list the file tokens
 * found in JSON stored on rules and on action configurations; Up creates both views and Down drops
 * them. Each view unpacks the JSON with nested OPENJSON calls joined by CROSS APPLY.
 */
#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    using Microsoft.EntityFrameworkCore.Migrations;
    using Dratavo.Connect.ManagementServer.Database;
    using Microsoft.EntityFrameworkCore.Infrastructure;

    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250324151534_IOT-19936-extract-file-tokens-from-json")]
    public partial class IOT19936extractfiletokensfromjson : Migration
    {
        /// <summary>
        /// Walks each rule's actions, then every node under each action's inputs, and parses the
        /// first entry of that node's values array as JSON. A row is kept only when that entry
        /// holds both a token and a sha256Hash, and DISTINCT removes duplicate tokens within a
        /// rule.
        /// </summary>
        private const string CreateViewRuleFileTokens =
"""
CREATE VIEW [dbo].[ViewRuleFileTokens] AS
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
WHERE ISJSON(FileDataRaw) > 0 AND FileToken IS NOT NULL AND sha256Hash IS NOT NULL
""";

        private const string DropViewRuleFileTokens =
"""
DROP VIEW [dbo].[ViewRuleFileTokens]
""";

        /// <summary>
        /// Same unpacking as the rules view, except inputs is read from the top level of
        /// ActionConfigurationInputs rather than from an actions array.
        /// </summary>
        private const string CreateViewActionConfigurationFileTokens =
"""
CREATE VIEW [dbo].[ViewActionConfigurationFileTokens] AS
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
WHERE ISJSON(FileDataRaw) > 0 AND FileToken IS NOT NULL AND sha256Hash IS NOT NULL
""";

        private const string DropViewActionConfigurationFileTokens =
"""
DROP VIEW [dbo].[ViewActionConfigurationFileTokens]
""";

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // CREATE VIEW must be alone in its batch, so each view gets its own Sql call.
            migrationBuilder.Sql(CreateViewRuleFileTokens, suppressTransaction: false);
            migrationBuilder.Sql(CreateViewActionConfigurationFileTokens, suppressTransaction: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Each view reads only tables, so the two drops can run in either order.
            migrationBuilder.Sql(DropViewRuleFileTokens, suppressTransaction: false);
            migrationBuilder.Sql(DropViewActionConfigurationFileTokens, suppressTransaction: false);
        }
    }
}
