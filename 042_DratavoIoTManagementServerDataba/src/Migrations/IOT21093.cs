/*
 * Multiplies the Duration input of every 'Global_Delay' action by 60, such as minutes to seconds,
 * inside JSON stored in two tables. The first batch edits Rules.RuleJson, where actions sit under
 * '$.actions'; the second edits ActionConfiguration.ActionConfigurationInputs, whose root is the
 * action array. Each batch walks array positions from 0 to the highest index found in any row. It
 * rewrites one position per pass, so a rule with several delay steps gets each of them converted.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20241216165151_IOT-21093")]
    public partial class IOT21093 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // An UPDATE joined to several matching rows changes a target row only once, so
            // matching one StepIndex per pass lets every delay step in a rule be rewritten. If no
            // row has actions, @max is NULL and the loop never runs. Example: values[0] "5"
            // becomes the string "300".
            migrationBuilder.Sql(@"
                DECLARE @i int = 0;
                DECLARE @max int = (SELECT MAX(CAST(s.[key] AS int)) FROM [Rules] r CROSS APPLY OPENJSON(r.[RuleJson], '$.actions') s);
                WHILE @i <= @max
                BEGIN
                ;WITH GlobalDelayActions AS (
                    SELECT r.[Id],
                           s.[key] AS StepIndex,
                           JSON_VALUE(s.value, '$.inputs.Duration.values[0]') AS OldValue
                    FROM [Rules] r
                    CROSS APPLY OPENJSON(r.[RuleJson], '$.actions') s
                    WHERE JSON_VALUE(s.value, '$.actionId') = 'Global_Delay'
                )
                UPDATE r
                SET [RuleJson] = JSON_MODIFY(
                    [RuleJson],
                    '$.actions[' + GlobalDelayActions.StepIndex + '].inputs.Duration.values[0]',
                    CAST(CAST(GlobalDelayActions.OldValue AS int) * 60 AS NVARCHAR(10))
                )
                FROM [Rules] r
                INNER JOIN GlobalDelayActions ON r.[Id] = GlobalDelayActions.[Id] AND GlobalDelayActions.StepIndex = CAST(@i AS NVARCHAR(10));
                SET @i += 1;
                END
            ");

            // Same per-index loop as above, but array positions are taken from the document root,
            // so the path is '$[n]' rather than '$.actions[n]'.
            migrationBuilder.Sql(@"
                DECLARE @i int = 0;
                DECLARE @max int = (SELECT MAX(CAST(s.[key] AS int)) FROM [ActionConfiguration] ac CROSS APPLY OPENJSON(ac.[ActionConfigurationInputs], '$') s);
                WHILE @i <= @max
                BEGIN
                ;WITH GlobalDelayActions AS (
                    SELECT ac.[Id],
                           s.[key] AS StepIndex,
                           JSON_VALUE(s.value, '$.inputs.Duration.values[0]') AS OldValue
                    FROM [ActionConfiguration] ac
                    CROSS APPLY OPENJSON(ac.[ActionConfigurationInputs], '$') s
                    WHERE JSON_VALUE(s.value, '$.actionId') = 'Global_Delay'
                )
                UPDATE ac
                SET [ActionConfigurationInputs] = JSON_MODIFY(
                    [ActionConfigurationInputs],
                    '$[' + GlobalDelayActions.StepIndex + '].inputs.Duration.values[0]',
                    CAST(CAST(GlobalDelayActions.OldValue AS int) * 60 AS NVARCHAR(10))
                )
                FROM [ActionConfiguration] ac
                INNER JOIN GlobalDelayActions ON ac.[Id] = GlobalDelayActions.[Id] AND GlobalDelayActions.StepIndex = CAST(@i AS NVARCHAR(10));
                SET @i += 1;
                END
            ");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {

        }
    }
}
