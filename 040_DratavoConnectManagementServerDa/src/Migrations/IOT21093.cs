/*
 * Entity Framework Core migration that multiplies by 60 the first Duration value of each
 * Global_Delay action held as JSON. It does this in Rules.RuleJson, under its actions array, and
 * in ActionConfiguration.ActionConfigurationInputs, whose top level is the array. Each column is
 * rewritten by one SQL batch that walks array indexes one at a time. Down does nothing.
 */
#pragma warning disable CS8625
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Microsoft.Extensions.Configuration;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations;

[DbContext(typeof(ApplicationDbContext))]
[Migration("20241216165151_IOT-21093")]
public partial class IOT21093 : Migration
{
    /// <summary>
    /// Runs two batches with the same pattern, so both JSON shapes are converted in one migration.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder)
    {

        // The batch takes @max as the highest action index in any row, then makes one pass per
        // index, updating only actions at index @i. This way each UPDATE joins at most one action
        // to a row. Example: a rule with delays at indexes 1 and 3 is changed on passes 1 and 3,
        // and "5" becomes "300", written back as a string. With no actions, @max is NULL and the
        // loop never runs. A non-integer value makes CAST fail.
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

        // Update ActionConfiguration.ActionConfigurationInputs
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

    /// <summary>
    /// Rolling back leaves the multiplied durations in place.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder)
    {
    }
}
