/*
 * Seeds a new database with its starting rows as an Entity Framework Core migration bound to
 * ApplicationDbContext. The migrator applies migrations in the order of their migration ids. All
 * the data goes through one raw SQL string in Up, so none of it passes through the entity model or
 * change tracking. The rows cover a four-group device tree, two security roles with their
 * permission rows, named JSON settings documents, one identity settings row, an SMS counter row,
 * two feature toggles and key-value application config. Several values refer to Ids set elsewhere
 * in the same script, so those Ids and the insert order have to stay in step.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Dratavo.IoT.ManagementServer.DataStructures.AccessControl;
using Dratavo.IoT.ManagementServer.DataStructures.XsightIntegration;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations;

[DbContext(typeof(ApplicationDbContext))]
[Migration("20230712221122_InitialMigration3")]
public partial class InitialMigration3 : Migration
{
    /// <summary>
    /// Up only runs the seed script. The script uses SQL Server syntax (bracketed names, N''
    /// literals, IDENTITY_INSERT), so it suits only that provider. Order matters across tables.
    /// DeviceGroups row 1 comes before rows 2 to 4, whose ParentId is 1. SecurityRoles 1 and 2 come
    /// before the RolePermissions rows whose RoleId names them. The DefaultRoleConfig setting
    /// stores defaultRoleId 2, which is the Global User role seeded here. Changing a role or group
    /// Id means changing every number that refers to it.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder)
    {
      // Each table block sets IDENTITY_INSERT ON so the listed Ids are stored rather than
      // generated, then sets it OFF before the next block, because SQL Server allows it on for
      // only one table per session at a time. EF Core's SQL Server provider splits this string at
      // the GO lines and runs each part as its own batch. In this verbatim string each pair of
      // double quotes becomes one, so the Json columns receive plain JSON. RolePermissions gives
      // each role one row for each of the 25 seeded PermissionType values (0 to 25, without 20):
      // role 1 has AccessLevel 15 on all of them, and role 2 mixes 15, 2 and 0.
      migrationBuilder.Sql(@"
SET IDENTITY_INSERT [dbo].[DeviceGroups] ON
INSERT INTO [dbo].[DeviceGroups] ([Id], [GroupName], [Description], [ParentId], [CreationDate], [UserId], [Tag]) VALUES (1, N'My Company', N'Holds all Connect managed devices in your company [Placeholder - Use, rename or delete as needed]', NULL, '20230712 21:58:13.8476576 +00:00', NULL, NULL)
INSERT INTO [dbo].[DeviceGroups] ([Id], [GroupName], [Description], [ParentId], [CreationDate], [UserId], [Tag]) VALUES (2, N'Facilities', N'Sub-group for all devices used to monitor and manage the companies buildings and other physical structures  [Placeholder - Use, rename or delete as needed]', 1, '20230712 21:58:13.8841442 +00:00', NULL, NULL)
INSERT INTO [dbo].[DeviceGroups] ([Id], [GroupName], [Description], [ParentId], [CreationDate], [UserId], [Tag]) VALUES (3, N'Manufacturing', N'Sub-group for all devices in the Manufacturing plant(s)  [Placeholder - Use, rename or delete as needed]', 1, '20230712 21:58:13.9011946 +00:00', NULL, NULL)
INSERT INTO [dbo].[DeviceGroups] ([Id], [GroupName], [Description], [ParentId], [CreationDate], [UserId], [Tag]) VALUES (4, N'Warehouse', N'Sub-group for all devices in the Warehouse(s)  [Placeholder - Use, rename or delete as needed]', 1, '20230712 21:58:13.9030894 +00:00', NULL, NULL)
SET IDENTITY_INSERT [dbo].[DeviceGroups] OFF
GO
SET IDENTITY_INSERT [dbo].[SecurityRoles] ON
INSERT INTO [dbo].[SecurityRoles] ([Id], [Name], [ExternalId], [Created], [LastModified], [FixedPermissions]) VALUES (1, N'Administrator', N'db3e522b-84b2-4383-b935-c1e706ab5b09', '20230712 21:58:13.1848100 +00:00', '20230712 21:58:13.1848100 +00:00', 1)
INSERT INTO [dbo].[SecurityRoles] ([Id], [Name], [ExternalId], [Created], [LastModified], [FixedPermissions]) VALUES (2, N'Global User', N'fdba030a-40f2-45f3-971d-aa79b6418fb4', '20230712 21:58:13.1848100 +00:00', '20230712 21:58:13.1848100 +00:00', 0)
SET IDENTITY_INSERT [dbo].[SecurityRoles] OFF
GO
SET IDENTITY_INSERT [dbo].[Permissions] ON
INSERT INTO [dbo].[Permissions] ([PermissionType], [Id]) VALUES (0, 13)
INSERT INTO [dbo].[Permissions] ([PermissionType], [Id]) VALUES (1, 14)
INSERT INTO [dbo].[Permissions] ([PermissionType], [Id]) VALUES (2, 15)
INSERT INTO [dbo].[Permissions] ([PermissionType], [Id]) VALUES (3, 16)
INSERT INTO [dbo].[Permissions] ([PermissionType], [Id]) VALUES (4, 17)
INSERT INTO [dbo].[Permissions] ([PermissionType], [Id]) VALUES (5, 18)
INSERT INTO [dbo].[Permissions] ([PermissionType], [Id]) VALUES (6, 19)
INSERT INTO [dbo].[Permissions] ([PermissionType], [Id]) VALUES (7, 20)
INSERT INTO [dbo].[Permissions] ([PermissionType], [Id]) VALUES (8, 21)
INSERT INTO [dbo].[Permissions] ([PermissionType], [Id]) VALUES (9, 1)
INSERT INTO [dbo].[Permissions] ([PermissionType], [Id]) VALUES (10, 2)
INSERT INTO [dbo].[Permissions] ([PermissionType], [Id]) VALUES (11, 3)
INSERT INTO [dbo].[Permissions] ([PermissionType], [Id]) VALUES (12, 22)
INSERT INTO [dbo].[Permissions] ([PermissionType], [Id]) VALUES (13, 23)
INSERT INTO [dbo].[Permissions] ([PermissionType], [Id]) VALUES (14, 24)
INSERT INTO [dbo].[Permissions] ([PermissionType], [Id]) VALUES (15, 25)
INSERT INTO [dbo].[Permissions] ([PermissionType], [Id]) VALUES (16, 4)
INSERT INTO [dbo].[Permissions] ([PermissionType], [Id]) VALUES (17, 5)
INSERT INTO [dbo].[Permissions] ([PermissionType], [Id]) VALUES (18, 6)
INSERT INTO [dbo].[Permissions] ([PermissionType], [Id]) VALUES (19, 7)
INSERT INTO [dbo].[Permissions] ([PermissionType], [Id]) VALUES (21, 8)
INSERT INTO [dbo].[Permissions] ([PermissionType], [Id]) VALUES (22, 9)
INSERT INTO [dbo].[Permissions] ([PermissionType], [Id]) VALUES (23, 10)
INSERT INTO [dbo].[Permissions] ([PermissionType], [Id]) VALUES (24, 11)
INSERT INTO [dbo].[Permissions] ([PermissionType], [Id]) VALUES (25, 12)
SET IDENTITY_INSERT [dbo].[Permissions] OFF
GO
SET IDENTITY_INSERT [dbo].[RolePermissions] ON
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (1, 15, 0, 1)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (2, 15, 1, 1)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (3, 15, 2, 1)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (4, 15, 3, 1)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (5, 15, 4, 1)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (6, 15, 5, 1)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (7, 15, 6, 1)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (8, 15, 7, 1)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (9, 15, 8, 1)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (10, 15, 9, 1)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (11, 15, 10, 1)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (12, 15, 11, 1)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (13, 15, 12, 1)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (14, 15, 13, 1)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (15, 15, 14, 1)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (16, 15, 15, 1)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (17, 15, 16, 1)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (18, 15, 17, 1)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (19, 15, 18, 1)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (20, 15, 19, 1)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (21, 15, 21, 1)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (22, 15, 22, 1)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (23, 15, 23, 1)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (24, 15, 24, 1)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (25, 15, 25, 1)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (26, 15, 0, 2)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (27, 15, 1, 2)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (28, 0, 2, 2)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (29, 0, 3, 2)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (30, 0, 4, 2)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (31, 0, 5, 2)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (32, 0, 6, 2)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (33, 15, 7, 2)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (34, 0, 8, 2)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (35, 15, 9, 2)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (36, 2, 10, 2)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (37, 0, 11, 2)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (38, 0, 12, 2)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (39, 0, 13, 2)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (40, 0, 14, 2)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (41, 0, 15, 2)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (42, 0, 16, 2)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (43, 0, 17, 2)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (44, 0, 18, 2)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (45, 0, 19, 2)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (46, 0, 21, 2)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (47, 0, 22, 2)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (48, 15, 23, 2)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (49, 15, 24, 2)
INSERT INTO [dbo].[RolePermissions] ([Id], [AccessLevel], [PermissionType], [RoleId]) VALUES (50, 0, 25, 2)
SET IDENTITY_INSERT [dbo].[RolePermissions] OFF
GO
SET IDENTITY_INSERT [dbo].[Settings] ON
INSERT INTO [dbo].[Settings] ([Id], [Name], [Json]) VALUES (1, N'MobiControlConfig', N'{""url"":""https://www.vendor.example/mobicontrol"",""enabled"":false,""userName"":null,""password"":null,""clientId"":null,""clientSecret"":null,""certificateFileName"":null,""certificateBase64"":null}')
INSERT INTO [dbo].[Settings] ([Id], [Name], [Json]) VALUES (2, N'XsightConfig', N'{""url"":""https://www.vendor.example/products/xsight"",""enabled"":false,""userName"":null,""password"":null,""clientId"":null,""clientSecret"":null,""certificateFileName"":null,""reporterPublicGuid"":null,""groupId"":null,""certificateFilePath"":null,""certificateBase64"":null}')
INSERT INTO [dbo].[Settings] ([Id], [Name], [Json]) VALUES (3, N'SnapConfig', N'{""url"":""https://www.vendor.example/snap"",""enabled"":false}')
INSERT INTO [dbo].[Settings] ([Id], [Name], [Json]) VALUES (4, N'MeasurementSystemConfig', N'{""MeasurementSystem"":0}')
INSERT INTO [dbo].[Settings] ([Id], [Name], [Json]) VALUES (5, N'EmailServerConfig', N'{""host"":null,""port"":null,""username"":null,""password"":null,""enableSsl"":false,""fromAddress"":null,""fromDisplayName"":null,""enabled"":false}')
INSERT INTO [dbo].[Settings] ([Id], [Name], [Json]) VALUES (6, N'TransactionTimeoutConfig', N'{""timeoutValueInMs"":60000}')
INSERT INTO [dbo].[Settings] ([Id], [Name], [Json]) VALUES (7, N'ConnectionPingIntervalConfig', N'{""intervalValueInMin"":720}')
INSERT INTO [dbo].[Settings] ([Id], [Name], [Json]) VALUES (8, N'AutoLogoutConfig', N'{""enabled"":false}')
INSERT INTO [dbo].[Settings] ([Id], [Name], [Json]) VALUES (9, N'SMSConfig', N'{""enabled"":false,""smsLimitEmailRecipient"":null}')
INSERT INTO [dbo].[Settings] ([Id], [Name], [Json]) VALUES (10, N'LicenseNotificationConfigName', N'{""devicesRemainingThreshold"":0,""licenseNotificationTypeEnums"":null,""smsRecipientNumbers"":null,""emailRecipients"":null,""slackChannel"":null,""updatedByUser"":false,""enabled"":true}')
INSERT INTO [dbo].[Settings] ([Id], [Name], [Json]) VALUES (11, N'DatabaseTruncationConfig', N'{""systemLogs"":{""enabled"":true,""timeValue"":1,""timeUnit"":2,""sizeInGb"":0.5,""archive"":false},""deviceHistory"":{""enabled"":true,""timeValue"":1,""timeUnit"":2,""sizeInGb"":4.0,""archive"":false},""ruleHistory"":{""enabled"":true,""timeValue"":1,""timeUnit"":2,""sizeInGb"":0.5,""archive"":false},""auditHistory"":{""enabled"":true,""timeValue"":1,""timeUnit"":2,""sizeInGb"":0.5,""archive"":false},""deviceCertsHistory"":{""enabled"":true,""timeValue"":1,""timeUnit"":2,""sizeInGb"":0.5,""archive"":false},""archiveFolder"":null,""deleteArchives"":false,""deleteArchivesTimeValue"":12,""deleteArchivesTimeUnit"":2}')
INSERT INTO [dbo].[Settings] ([Id], [Name], [Json]) VALUES (12, N'PasswordSecurityConfig', N'{""minimumLength"":8,""uppercaseRequired"":true,""lowercaseRequired"":true}')
INSERT INTO [dbo].[Settings] ([Id], [Name], [Json]) VALUES (13, N'DefaultRoleConfig', N'{""defaultRoleId"":2}')
INSERT INTO [dbo].[Settings] ([Id], [Name], [Json]) VALUES (14, N'UniqueGroupNamesConfig', N'{""enabled"":false}')
INSERT INTO [dbo].[Settings] ([Id], [Name], [Json]) VALUES (15, N'SlackConfig', N'{""enabled"":false,""serverAddress"":""https://slack.com/api/"",""botToken"":null,""useTokenRotation"":false,""clientId"":null,""clientSecret"":null,""accessToken"":null,""refreshToken"":null}')
INSERT INTO [dbo].[Settings] ([Id], [Name], [Json]) VALUES (16, N'AuditLogConfig', N'{""enabled"":true}')
INSERT INTO [dbo].[Settings] ([Id], [Name], [Json]) VALUES (17, N'AccessControlPolicyConfig', N'{""enableFailedLoginLockout"":true,""failedLoginAttemptsAllowed"":5,""enableAutoResetLockout"":true,""autoResetLockoutAfterMinutes"":5}')
INSERT INTO [dbo].[Settings] ([Id], [Name], [Json]) VALUES (18, N'RSAKeyContainerName', N'{""rsaKeyContainerName"":""VVIYQMNSJMDFDFITIMGWVNSWXRDVRWZDBPWDIMKCOROKKJEPUDBQSOOPMOCYMVQESPZHGYMKXSFXUOKCQCUNOVLZMJNIQHVIBLQF""}')
INSERT INTO [dbo].[Settings] ([Id], [Name], [Json]) VALUES (19, N'RegistryServiceConfigName', N'{""userName"":null,""password"":null,""clientId"":null,""clientSecret"":null,""url"":null,""enabled"":false,""certificateFileName"":null,""certificateBase64"":null}')
INSERT INTO [dbo].[Settings] ([Id], [Name], [Json]) VALUES (20, N'GlobalProxyConfig', N'{""enabled"":false,""address"":null,""port"":0,""requireAuthentication"":false,""username"":null,""password"":null,""domainExceptions"":null,""testConnectionAddress"":null}')
INSERT INTO [dbo].[Settings] ([Id], [Name], [Json]) VALUES (21, N'DeviceLogsConfig', N'{""logRemovalTimeInterval"":null,""logRemovalSizeThreshold"":null}')
SET IDENTITY_INSERT [dbo].[Settings] OFF
GO
SET IDENTITY_INSERT [dbo].[IdentitySettings] ON
INSERT INTO [dbo].[IdentitySettings] ([Id], [Enabled], [ClientId], [ClientSecret], [IdentityUri], [CertificateBase64], [ScimClientId], [ScimClientSecret], [Type], [EntityId], [SSOLoginUrl], [SSOLogoutUrl], [IDPSigningCertificateBase64], [IDPSigningCertificateFilename], [MigrateTo22Required], [Name], [AutoCreateGroups], [MetadataUrl], [MetadataFileName]) VALUES (1, 0, NULL, NULL, N'https://www.vendor.example/identity', NULL, NULL, NULL, N'DRATAVO_Identity', NULL, NULL, NULL, NULL, NULL, 0, NULL, 0, NULL, NULL)
SET IDENTITY_INSERT [dbo].[IdentitySettings] OFF
GO
SET IDENTITY_INSERT [dbo].[SmsLimitInfoes] ON
INSERT INTO [dbo].[SmsLimitInfoes] ([Id], [SmsLimitJsonInfo]) VALUES (1, N'{""LastSentDate"":""1975-01-01T01:01:01+01:00"",""Counter"":0,""EmailAlertSent"":false}')
SET IDENTITY_INSERT [dbo].[SmsLimitInfoes] OFF
GO
SET IDENTITY_INSERT [dbo].[FeatureToggles] ON
INSERT INTO [dbo].[FeatureToggles] ([Id], [ToggleName], [IsEnabled]) VALUES (2, N'NetworkInventoryService', 1)
INSERT INTO [dbo].[FeatureToggles] ([Id], [ToggleName], [IsEnabled]) VALUES (3, N'VisualizationEdit', 1)
SET IDENTITY_INSERT [dbo].[FeatureToggles] OFF
GO
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'canvasesBaseDir', N'../../../Canvases/')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'certificateAutoDeployBatchSize', N'500')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'certificateAutoDeployDaysToRetry', N'30')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'certificateAutoDeployDeployMs', N'60000')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'certificateAutoRenewalGenerationDayOffset', N'1')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'certificateAutoRenewalParallelRenew', N'10')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'certificateAutoRenewalScheduleHourOfDay', N'0')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'certifiedDevicesFile', N'../../../CertifiedDevices/CertifiedDeviceList.xml')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'corsAllowedOrigins', N'')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'deviceConnectionStatusTaskFrequencyInMinutes', N'3')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'deviceImagesDir', N'../../../DeviceImages')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'deviceViewsBaseDir', N'../../../DeviceViews/')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'deviceViewsFileExtension', N'dvs')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'emailTimeoutSeconds', N'60')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'enablePrintingOfPaStatistics', N'true')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'inactivityTimeoutDuration', N'180000')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'licenseCheckTaskFrequencyInDays', N'1')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'licenseCheckTaskHourOfDay', N'8')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'ms_listenTo_cluster_port', N'4651')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'ms_listenTo_pa_port', N'4649')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'msServerBindURL', N'https://+:443')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'msWebBasePath', N'/Connect')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'networkInventoryMaxIPsPerPA', N'1024')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'networkInventoryParallelPingsPerPA', N'10')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'networkInventoryPingNetworkTimeout', N'6000')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'networkInventoryPingTimeoutPerHost', N'3000')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'networkInventorySearchPaTimeout', N'20000')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'notificationServiceAddress', N'https://notificationservice.vendor.example/')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'oAuthAccessTokenIdentityLifetimeSeconds', N'14400')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'oauthCallBackUrlCode', N'https://+:443/Connect/api/oauth/callback/code')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'oauthCallBackUrlImplicit', N'https://+:443/Connect/api/oauth/callback/implicit')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'oAuthRefreshTokenMaxPerUser', N'100')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'oauthServerName', N'DratavoConnectManagementServer')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'oauthSuccessRedirect', N'https://localhost:443/Connect/#/administration/system-management/service-configuration')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'oAuthTokenLifetimeSeconds', N'1200')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'paStatisticsPrintingInterval', N'3600000')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'pongTimeoutDuration', N'60000')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'propertyRendererDefinitionsBaseDir', N'../../../PropertyRendererDefinitions/')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'propertyRendererDefinitionsFileExtension', N'*.xml')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'ProtocolBaseDir', N'../../../ProtocolDefinitions/')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'reportRowLimit', N'100000')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'ruleHistoryBatchSize', N'1000')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'semanticConvertersBaseDir', N'../../../SemanticConverters/')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'semanticModelFileExtension', N'*.mdl')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'semanticModelsBaseDir', N'../../../SemanticModels/')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'dratavoXsightTicketAssignee', N'')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'dratavoXsightTicketDeviceIds', N'')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'dratavoXsightTicketMethod', N'chat')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'dratavoXsightTicketStatus', N'open')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'translationsBaseDir', N'../../../Translations/')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'userFeedbackEmail', N'support@vendor.example')
INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'userPermissionsCacheTimeSeconds', N'10')
GO
");
    }
}
