/*
 * An EF Core migration that adds three SQL Server views, which turn the JSON in each dbo.Rules
 * row's RuleJson into flat (RuleId, id) pairs for devices, device types and device groups. Up
 * builds one script per view and passes each to migrationBuilder.Sql. Down drops all three. Each
 * view reads rule types 1 to 4 from arrays under every action and condition, and types 5 and 7
 * from top-level fields. SELECT DISTINCT leaves each pair once per rule. OPENJSON needs a database
 * compatibility level of 130 or higher.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240827150852_IOT-19398")]
    public partial class IOT19398 : Migration
    {
     

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {

            // CREATE VIEW must be the first statement in its batch, so the GO lines around it are
            // needed; EF Core's SQL Server migrations split this text into separate batches at
            // each GO line. The views go to the connection's database. In the first branch, CROSS
            // APPLY drops any action or condition without a deviceIDs array, and any rule with
            // none at all.
            string sql = @"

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

            // Maps rules to device type ids. For types 1 to 4 it joins four sources: the plain
            // deviceTypeIDs arrays, and the deviceTypeId field of each object in the
            // deviceTypeInDeviceGroups arrays, in both actions and conditions. For example, a type
            // 1 rule whose actions hold {"deviceTypeIDs":[3,4]} and whose conditions hold
            // {"deviceTypeIDs":[4]} gives 3, 4, 4, which DISTINCT reduces to two rows. Type 5
            // reads the overallDeviceTypeIDs array.
            string sql2 = @"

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

            // Maps rules to group ids. Types 1 to 4 read the deviceGroupIds array at
            // deviceTypeInDeviceGroups.deviceGroupIds under each action and condition. Type 5
            // reads the overallDeviceGroupIds array. Type 7 reads the single overallDeviceGroupId
            // from the root object, and the IS NOT NULL filter drops rules where that value is
            // missing or null.
            string sql3 = @"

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

            // Each view selects only from dbo.Rules, so the three scripts don't depend on each
            // other. dbo.Rules with its Id, RuleType and RuleJson columns must already exist when
            // this migration runs. If one script fails, Up stops there, and the views created
            // before it stay in place.
            migrationBuilder.Sql(sql);
            migrationBuilder.Sql(sql2);
            migrationBuilder.Sql(sql3);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // IF EXISTS lets the rollback succeed even when some of the views are absent, for
            // example after an Up that stopped partway. All three drops run in one batch, which
            // the final GO ends.
            string sql = @"

                DROP VIEW If Exists [dbo].[ViewRuleDeviceIds]
                DROP VIEW If Exists [dbo].[ViewRuleDeviceTypeIds]
                DROP VIEW If Exists [dbo].[ViewRuleGroupIds]
                GO
";

            // No view references another, so the order of the drops does not matter. Only the
            // views are removed; the rows in dbo.Rules are left as they are.
            migrationBuilder.Sql(sql);
        }
    }
}
