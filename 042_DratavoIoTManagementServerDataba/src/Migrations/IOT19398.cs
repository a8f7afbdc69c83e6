/*
 * Creates three SQL Server views that turn the JSON in dbo.Rules.RuleJson into flat (RuleId, id)
 * rows for devices, device types and device groups, and Down drops them. Each view uses OPENJSON
 * with CROSS APPLY to expand JSON arrays into one row per id. Rules of types 1 to 4 are read
 * through their actions and conditions arrays, while types 5 and 7 are read through top-level
 * fields. UNION ALL gathers every source and the outer SELECT DISTINCT then removes repeats.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240827150852_IOT-19398")]
    public partial class IOT19398 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // CREATE VIEW must be the only statement in its batch, so the GO lines split it from
            // the SET statements. EF Core's SQL Server migrations execute each
            // GO-separated batch on its own. ANSI_NULLS and QUOTED_IDENTIFIER are stored with the
            // view when it is created.
            var createRuleDeviceIdsView = @"


SET ANSI_NULLS ON
GO

SET QUOTED_IDENTIFIER ON
GO

            CREATE VIEW [dbo].[ViewRuleDeviceIds] AS

			SELECT DISTINCT RuleDeviceIds.RuleId, RuleDeviceIds.DeviceId FROM (

				SELECT
					[R].Id RuleId,
					DeviceIds.DeviceId
				FROM dbo.Rules [R]
				CROSS APPLY 
				( 
					Select DeviceId FROM OpenJson([R].RuleJson, '$.actions')
					WITH
					(
						deviceIDs nvarchar(max) '$.deviceIDs' AS JSON
					)
					CROSS APPLY OpenJson(deviceIDs, '$')
					WITH
					(
						DeviceId int '$'
					)
				 UNION ALL
				   Select DeviceId FROM OpenJson([R].RuleJson, '$.conditions')
					WITH
					(
						deviceIDs nvarchar(max) '$.deviceIDs' AS JSON
					)
					CROSS APPLY OpenJson(deviceIDs, '$')
					WITH
					(
						DeviceId int '$'
					)

				) As DeviceIds
			WHERE [R].RuleType IN (1,2,3,4)

			UNION ALL

				SELECT
					[R].Id RuleId,
					DeviceIds.DeviceId
				FROM dbo.Rules [R]
				CROSS APPLY 
				( 
					Select DeviceId FROM OpenJson([R].RuleJson, '$.overallDeviceIDs')
					WITH
					(
						DeviceId int '$'
					)
				) As DeviceIds
			WHERE [R].RuleType IN (5,7)
		) As RuleDeviceIds

GO

";

            // Rules of types 1 to 4 have four sources here: the plain deviceTypeIDs arrays and the
            // deviceTypeId of each object in deviceTypeInDeviceGroups, each in both actions and
            // conditions. Type 5 reads the overallDeviceTypeIDs array. Type 7 reads a single
            // top-level value, and IS NOT NULL drops type 7 rules that lack it. For example, a
            // rule whose actions element holds deviceTypeIDs [3,3] and whose conditions element
            // holds deviceTypeIDs [3] gives three raw rows, which DISTINCT reduces to a single
            // (RuleId, 3) row.
            var createRuleDeviceTypeIdsView = @"

SET ANSI_NULLS ON
GO

SET QUOTED_IDENTIFIER ON
GO

            CREATE VIEW [dbo].[ViewRuleDeviceTypeIds] AS

			SELECT DISTINCT RuleDeviceTypeIds.RuleId, RuleDeviceTypeIds.DeviceTypeId FROM (

				SELECT
					[R].Id RuleId,
					DeviceTypeIds.DeviceTypeId
				FROM dbo.Rules [R]
				CROSS APPLY 
				( 
					Select DeviceTypeId FROM OpenJson([R].RuleJson, '$.actions')
					WITH
					(
						deviceTypeIDs nvarchar(max) '$.deviceTypeIDs' AS JSON
					)
					CROSS APPLY OpenJson(deviceTypeIDs, '$')
					WITH
					(
						DeviceTypeId int '$'
					)
				 UNION ALL
				   Select DeviceTypeId FROM OpenJson([R].RuleJson, '$.conditions')
					WITH
					(
						deviceTypeIDs nvarchar(max) '$.deviceTypeIDs' AS JSON
					)
					CROSS APPLY OpenJson(deviceTypeIDs, '$')
					WITH
					(
						DeviceTypeId int '$'
					)
				UNION ALL
				Select DeviceTypeId FROM OpenJson([R].RuleJson, '$.actions')
					WITH
					(
						deviceTypeIDs nvarchar(max) '$.deviceTypeInDeviceGroups' AS JSON
					)
					CROSS APPLY OpenJson(deviceTypeIDs, '$')
					WITH
					(
						DeviceTypeId int '$.deviceTypeId'
					)
	
				 UNION ALL
				   Select DeviceTypeId FROM OpenJson([R].RuleJson, '$.conditions')
					WITH
					(
						deviceTypeIDs nvarchar(max) '$.deviceTypeInDeviceGroups' AS JSON
					)
					CROSS APPLY OpenJson(deviceTypeIDs, '$')
					WITH
					(
						DeviceTypeId int '$.deviceTypeId'
					)

				) As DeviceTypeIds
			WHERE [R].RuleType IN (1,2,3,4)

			UNION ALL

				SELECT
					[R].Id RuleId,
					DeviceTypeIds.DeviceTypeId
				FROM dbo.Rules [R]
				CROSS APPLY 
				( 
					Select DeviceTypeId FROM OpenJson([R].RuleJson, '$.overallDeviceTypeIDs')
					WITH
					(
						DeviceTypeId int '$'
					)
				) As DeviceTypeIds
			WHERE [R].RuleType = 5

			UNION ALL

				SELECT
					[R].Id RuleId,
					DeviceTypeIds.DeviceTypeId
				FROM dbo.Rules [R]
				CROSS APPLY 
				( 
					Select DeviceTypeId FROM OpenJson([R].RuleJson, '$')
					WITH
					(
						DeviceTypeId int '$.deviceTypeInDeviceGroups'
					)
				) As DeviceTypeIds
			WHERE [R].RuleType = 7 AND DeviceTypeId IS NOT NULL
		) As RuleDeviceTypeIds

GO

";

            // For types 1 to 4, group ids come from the deviceTypeInDeviceGroups.deviceGroupIds
            // path inside each action and condition element. When that path is missing, the WITH
            // column is NULL, and OPENJSON over NULL yields no rows, so those elements add nothing
            // rather than a NULL id. Type 5 reads the overallDeviceGroupIds array. Type 7 reads
            // the single overallDeviceGroupId value, with NULL filtered out.
            var createRuleGroupIdsView = @"


SET ANSI_NULLS ON
GO

SET QUOTED_IDENTIFIER ON
GO

            CREATE VIEW [dbo].[ViewRuleGroupIds] AS

			SELECT DISTINCT RuleGroupIds.RuleId, RuleGroupIds.GroupId FROM (

				SELECT
					[R].Id RuleId,
					GroupIds.GroupId
				FROM dbo.Rules [R]
				CROSS APPLY 
				( 
				Select GroupId FROM OpenJson([R].RuleJson, '$.actions')
					WITH
					(
						deviceGroupIDs nvarchar(max) '$.deviceTypeInDeviceGroups.deviceGroupIds' AS JSON
					)
					CROSS APPLY OpenJson(deviceGroupIDs, '$')
					WITH
					(
						GroupId int '$'
					)
				 UNION ALL
				   Select GroupId FROM OpenJson([R].RuleJson, '$.conditions')
					WITH
					(
						deviceGroupIDs nvarchar(max) '$.deviceTypeInDeviceGroups.deviceGroupIds' AS JSON
					)
					CROSS APPLY OpenJson(deviceGroupIDs, '$')
					WITH
					(
						GroupId int '$'
					)

				) As GroupIds
			WHERE [R].RuleType IN (1,2,3,4)

			UNION ALL

				SELECT
					[R].Id RuleId,
					GroupIds.GroupId
				FROM dbo.Rules [R]
				CROSS APPLY 
				( 
					Select GroupId FROM OpenJson([R].RuleJson, '$.overallDeviceGroupIds')
					WITH
					(
						GroupId int '$'
					)
				) As GroupIds
			WHERE [R].RuleType = 5

			UNION ALL

				SELECT
					[R].Id RuleId,
					GroupIds.GroupId
				FROM dbo.Rules [R]
				CROSS APPLY 
				( 
					Select GroupId FROM OpenJson([R].RuleJson, '$')
					WITH
					(
						GroupId int '$.overallDeviceGroupId'
					)
				) As GroupIds
			WHERE [R].RuleType = 7 AND GroupId IS NOT NULL
		) As RuleGroupIds

GO
";

            // The three views only read dbo.Rules and do not depend on one another, so their order
            // here is free. Passing suppressTransaction false keeps them inside the transaction EF
            // opens for the migration.
            migrationBuilder.Sql((createRuleDeviceIdsView), suppressTransaction: false);
            migrationBuilder.Sql((createRuleDeviceTypeIdsView), suppressTransaction: false);
            migrationBuilder.Sql((createRuleGroupIdsView), suppressTransaction: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // IF EXISTS lets Down succeed even when one of the views is already absent, and the
            // views can be dropped in any order because none references another.
            string cmdstr = @"

                DROP VIEW If Exists [dbo].[ViewRuleDeviceIds]
                DROP VIEW If Exists [dbo].[ViewRuleDeviceTypeIds]
                DROP VIEW If Exists [dbo].[ViewRuleGroupIds]
                GO
";
            // suppressTransaction is not passed here, so it takes its default and the drops run in
            // the migration transaction, the same as the creates in Up.
            migrationBuilder.Sql((cmdstr));
        }
    }
}
