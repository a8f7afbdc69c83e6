/*
 * Updates the SQL Server view ViewRuleDeviceTypeIds, which maps each rule in dbo.Rules to the
 * device type ids found inside its RuleJson column. Up holds the whole view definition as one
 * script string and hands it to the migration builder to run, while Down runs nothing.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Dratavo.Connect.ManagementServer.Database;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional
namespace Dratavo.Connect.ManagementServer.Database.Migrations;

[DbContext(typeof(ApplicationDbContext))]
[Migration("20260908122602_IOT-32255-action-rule")]
public partial class IOT32255actionrule : Migration
{
    /// <summary>
    /// Only alters the view, so the view ViewRuleDeviceTypeIds must already exist, because ALTER
    /// VIEW fails on a missing view.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The view is a UNION ALL of five branches chosen by RuleType, wrapped in SELECT DISTINCT
        // so each RuleId and DeviceTypeId pair appears once. Types 1 to 4 read deviceTypeIDs
        // arrays under actions and conditions. Types 2 and 3 also read deviceTypeIds arrays nested
        // in deviceTypeInDeviceGroups entries, and types 1 and 4 read one deviceTypeId from each
        // such entry. Type 5 reads overallDeviceTypeIDs, and type 7 reads a root-level int and
        // drops nulls. For example, a type 1 rule with action ids [3,5] and condition ids [3]
        // yields (rule,3) and (rule,5).
        const string viewDefSql = @"SET ANSI_NULLS ON
GO

SET QUOTED_IDENTIFIER ON
GO


ALTER VIEW [dbo].[ViewRuleDeviceTypeIds] AS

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
				) As DeviceTypeIds
			WHERE [R].RuleType IN (1,2,3,4)

			UNION ALL

				SELECT
					[R].Id RuleId,
					DeviceTypeIds.DeviceTypeId
				FROM dbo.Rules [R]
				CROSS APPLY 
				( 
					Select DeviceTypeId FROM OpenJson([R].RuleJson, '$.actions')
					WITH
					(
						deviceTypeInDeviceGroups nvarchar(max) '$.deviceTypeInDeviceGroups' AS JSON
					)
					CROSS APPLY OpenJson(deviceTypeInDeviceGroups, '$')
					WITH
					(
						deviceTypeIdsArray nvarchar(max) '$.deviceTypeIds' AS JSON
					)
					CROSS APPLY OpenJson(deviceTypeIdsArray, '$')
					WITH
					(
						DeviceTypeId int '$'
					)

				 UNION ALL
				   Select DeviceTypeId FROM OpenJson([R].RuleJson, '$.conditions')
					WITH
					(
						deviceTypeInDeviceGroups nvarchar(max) '$.deviceTypeInDeviceGroups' AS JSON
					)
					CROSS APPLY OpenJson(deviceTypeInDeviceGroups, '$')
					WITH
					(
						deviceTypeIdsArray nvarchar(max) '$.deviceTypeIds' AS JSON
					)
					CROSS APPLY OpenJson(deviceTypeIdsArray, '$')
					WITH
					(
						DeviceTypeId int '$'
					)

				) As DeviceTypeIds
			WHERE [R].RuleType IN (2,3)

			UNION ALL

				SELECT
					[R].Id RuleId,
					DeviceTypeIds.DeviceTypeId
				FROM dbo.Rules [R]
				CROSS APPLY 
				( 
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
			WHERE [R].RuleType IN (1,4)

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
GO                ";

        // The SQL Server provider splits this script at each GO line into separate batches. ALTER
        // VIEW needs this because it must begin its own batch, and the view keeps the SET options
        // run in the earlier batches.
        migrationBuilder.Sql(viewDefSql);
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        
    }
}
