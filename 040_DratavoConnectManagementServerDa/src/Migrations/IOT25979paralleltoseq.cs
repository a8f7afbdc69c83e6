/*
 * Applies a data migration on SQL Server that gives every stored action a default failure-handling
 * "flow" of {"onFail":{"reaction":0}} where it has none. The first statement does this for the
 * input arrays of action configurations. The second does it for the "actions" array inside each
 * rule's JSON and removes the rule's actionExecutionMode. The Down method is empty, so rolling
 * back leaves the data unchanged.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250718175622_IOT-25979-parallel-to-seq")]
    public partial class IOT25979paralleltoseq : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Wrapping the literal in JSON_QUERY makes JSON_MODIFY insert an object rather than an
            // escaped string. When the array has no elements, STRING_AGG yields NULL, so COALESCE
            // keeps the original column value.
            migrationBuilder.Sql(@"UPDATE 
    [AC]
SET 
    [AC].ActionConfigurationInputs = [SUB].NewActionConfigurationInputs
FROM [dbo].[ActionConfiguration]
    [AC]
CROSS APPLY
(
    SELECT
        COALESCE('[' + STRING_AGG([NewInputs].Item, ',') + ']', [AC].ActionConfigurationInputs) NewActionConfigurationInputs
    FROM
    (
        SELECT
            CASE WHEN JSON_QUERY([Inputs].[value], '$.flow') IS NULL 
                THEN JSON_MODIFY([Inputs].[value], '$.flow', JSON_QUERY('{""onFail"":{""reaction"":0}}'))
                ELSE [Inputs].[value] 
                END AS Item
        FROM
            OPENJSON([AC].ActionConfigurationInputs) [Inputs]
    ) [NewInputs]

)  [SUB]", false);

            // Setting actionExecutionMode to NULL in lax mode deletes that property. A rule with
            // no "actions" key gets no aggregated rows, so its actions become '[]'.
            migrationBuilder.Sql(@"UPDATE 
    [R]
SET
    [R].RuleJson = JSON_MODIFY(
        JSON_MODIFY([R].RuleJson, '$.actions', JSON_QUERY([FIXED_ACTIONS].[ActionsJsonArray])),
        '$.actionExecutionMode',
        NULL)
FROM [dbo].[Rules]
    [R]
CROSS APPLY
(
    SELECT 
        COALESCE('[' + STRING_AGG([FIXED_ACTION].[NewActionJson], ',') + ']', '[]') AS [ActionsJsonArray]
    FROM OPENJSON([R].[RuleJson]) 
        [RULE_ROOT_OBJ]
    CROSS APPLY
    (
        SELECT 
            CASE WHEN JSON_QUERY([ACTION_OBJ].[value], '$.flow') IS NULL 
                THEN JSON_MODIFY([ACTION_OBJ].[value], '$.flow', JSON_QUERY('{""onFail"":{""reaction"":0}}'))
                ELSE [ACTION_OBJ].[value] 
                END AS [NewActionJson]
        FROM OPENJSON([RULE_ROOT_OBJ].[value])
            [ACTION_OBJ]
    )   [FIXED_ACTION]
    WHERE 
        [RULE_ROOT_OBJ].[key] = 'actions'

)  [FIXED_ACTIONS]", false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
