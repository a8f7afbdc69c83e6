/*
 * Backfills a default failure reaction into stored JSON action lists as an EF Core migration. Up
 * runs two raw SQL updates: one over ActionConfiguration inputs and one over the actions array
 * inside each Rules.RuleJson. Both give any element that lacks a flow object a
 * flow.onFail.reaction of 0. Passing false keeps each statement inside the migration transaction.
 * Down is empty, so rolling back leaves the rewritten JSON in place.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250718175622_IOT-25979-parallel-to-seq")]
    public partial class IOT25979paralleltoseq : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Rebuilds each ActionConfigurationInputs array element by element, adding
            // flow.onFail.reaction = 0 only where an element has no flow object. JSON_QUERY wraps
            // the literal so it is stored as an object, not an escaped string. A row with an empty
            // array keeps [] via COALESCE.
            migrationBuilder.Sql(@"UPDATE 
    [AC]
SET 
    [AC].ActionConfigurationInputs = [SUB].NewActionConfigurationInputs
FROM [dbo].[ActionConfiguration]
    [AC]
CROSS APPLY
(
    SELECT
        COALESCE('[' + STRING_AGG([NewInputs].Item, ',') + ']', '[]') NewActionConfigurationInputs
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

            // For each rule, it selects the root property whose key is 'actions' and patches each
            // element the same way as above. It wraps the rebuilt array in JSON_QUERY so it is
            // stored as an array, then sets $.actionExecutionMode to NULL, which removes that
            // property in lax mode. A rule with no actions key aggregates no rows, so COALESCE
            // writes "actions": [].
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
