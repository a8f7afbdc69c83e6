/*
 * Seeds and upgrades the management server database each time its migrations configuration runs:
 * it sets the connection and migration options, then Seed brings roles, permissions, application
 * configs, JSON settings, default device groups and a few data fixes to a known state. Most steps
 * add a row only when its key or name is absent, so a second run leaves existing data alone. A few
 * steps force an overwrite, and only to fill in missing parts or reshape an older stored format.
 * Order matters: roles and permissions are saved before anything looks up their Ids. Many steps
 * only change tracked entities and rely on the SaveChanges at the end of Seed.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.IO;
using System.Linq;
using System.Text;
using log4net;
using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.DataStructures.ScheduleEntities;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.NetStandardCommon;
using Dratavo.IoT.NetStandardCommon.Certificate;
using Dratavo.IoT.NetStandardCommon.LocalSettings;
using Dratavo.IoT.NetStandardCommon.Settings;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <summary>
    /// This class is called for any migrations. If you have any seeding/predefined data that you need to add this is the place. This class also handles creating default records and permissions.
    /// </summary>
    internal sealed class Configuration : DbMigrationsConfiguration<ApplicationDbContext>
    {
        /// <summary>
        /// Named log4net logger shared by every seeding step; the certificate moves report their
        /// caught exceptions through it.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger("DBMigrationConfig");
        /// <summary>
        /// Single shared instance used by the three certificate-moving methods to read a thumbprint
        /// from file bytes before a file is deleted.
        /// </summary>
        private static readonly ICertificateUtilitiesLite CertificateUtilitiesLite = new CertificateUtilitiesLite();

        /// <summary>
        /// The connection string and most default setting values come from Config, so it must be
        /// loaded before anything else runs.
        /// </summary>
        public Configuration()
        {
            // Must run first, because the very next statements and later Seed steps read Config
            // properties.
            Config.ReadAll();
            AutomaticMigrationsEnabled = false;
            // This flag only applies to automatic migrations, which are disabled on the line
            // above, so schema changes still come only from explicit migrations.
            AutomaticMigrationDataLossAllowed = true;
            // Points migrations at the configured management server connection and names the SQL
            // Server ADO.NET provider explicitly.
            TargetDatabase = new DbConnectionInfo(Config.ManagementServerConnection, "System.Data.SqlClient");
        }

        /// <summary>
        /// Entity Framework calls this after migrating to the latest version, so every step must
        /// tolerate running against an already seeded database.
        /// </summary>
        protected override void Seed(ApplicationDbContext context)
        {
            Log.Info("Seeding Started");
            // Raw SQL guarded by a table-existence check, so it does nothing on a database without
            // AspNetUsers; rows with no Source are marked as local.
            context.Database.ExecuteSqlCommand(@"
IF (EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE  TABLE_NAME = 'AspNetUsers')) BEGIN
    UPDATE AspNetUsers SET Source = 'local' WHERE Source is null;
END


");
            // Roles are created and saved first, because the permission, role-permission and
            // default-role steps below look them up by name or flag.
            AddDefaultRoles(context);
            AddDefaultApplicationConfigs(context);

            Log.Debug("Seeding Settings...");
            AddDefaultMobiControlSetting(context);
            AddDefaultXsightSetting(context);
            AddDefaultSnapSetting(context);
            AddDefaultMeasurementSystemSetting(context);
            AddDefaultEmailServerSetting(context);
            AddDefaultTransactionTimeoutSetting(context);
            AddDefaultConnectionPingIntervalSetting(context);
            AddDefaultAutoLogoutConfigSetting(context);
            AddDefaultSMSSetting(context);
            AddDefaultLicenseNotificationSetting(context);
            AddDefaultDatabaseTruncationSetting(context);
            AddDefaultPasswordSecuritySetting(context);
            AddDefaultDefaultRoleConfigSetting(context);
            AddDefaultUniqueGroupNamesSetting(context);
            AddDefaultSlackSetting(context);
            AddDefaultAuditLogSetting(context);
            AddDefaultAccessControlPolicySetting(context);
            // Removes two older setting rows by name; the removal is saved by a later SaveChanges
            // in this method.
            RemoveDefaultSettingsForLogsAndDeviceHistory(context);
            RemoveAssistInsightSettings(context);
            // Queries here read the database, so a setting added earlier in this run but not yet
            // saved is not found. On a fresh database these moves therefore do nothing until a
            // later run.
            MoveMobiControlCertificateFileToDb(context);
            MoveRegistryCertificateFileToDb(context);
            MoveXsightCertificateFileToDb(context);

            Log.Debug("Seeding Permissions...");
            // Permissions must exist and be saved before role permissions are linked to them
            // below.
            AddDefaultPermissions(context);
            // Picks the first role with fixed permissions, then the role named Global User; both
            // were ensured by AddDefaultRoles.
            AddDefaultRolePermissions(context, context.SecurityRoles.FirstOrDefault(x => x.FixedPermissions));
            AddDefaultRolePermissions(context, context.SecurityRoles.FirstOrDefault(x => x.Name.Equals("Global User")));

            // These and the following steps mostly change tracked entities without saving; the
            // SaveChanges at the end of Seed commits them.
            AddDefaultIdentitySetting(context);
            AddDefaultRsaKeyContainerSetting(context);
            AddDefaultRegistryServiceSetting(context);

            AddDefaultSmsLimit(context);
            AddDefaultGlobalProxyServiceSetting(context);
            // Cleans existing group names before the default groups are considered, so names
            // created below are unaffected.
            RemoveNonBreakingSpaceFromGroupName(context);
            UpdateNullTimeZoneReportSchedules(context);
            AddDefaultIdentitySettingsType(context);
            AddDefaultDeviceLogsSetting(context);

            Log.Debug("Seeding Default Groups");
            // Default groups are created only when the table is completely empty; any existing
            // group, even a renamed or unrelated one, blocks all four.
            if (!context.DeviceGroups.Any())
            {
                // AddDefaultGroup saves immediately, so the returned parent already has a database
                // Id for the three child groups.
                var parentGroup = AddDefaultGroup(context, "My Company",
                    "Holds all Connect managed devices in your company [Placeholder - Use, rename or delete as needed]");
                AddDefaultGroup(context, "Facilities",
                    "Sub-group for all devices used to monitor and manage the companies buildings and other physical structures  [Placeholder - Use, rename or delete as needed]",
                    parentGroup.Id);
                AddDefaultGroup(context, "Manufacturing",
                    "Sub-group for all devices in the Manufacturing plant(s)  [Placeholder - Use, rename or delete as needed]",
                    parentGroup.Id);
                AddDefaultGroup(context, "Warehouse",
                    "Sub-group for all devices in the Warehouse(s)  [Placeholder - Use, rename or delete as needed]",
                    parentGroup.Id);
            }


            // Commits every change the preceding steps only tracked, such as group names, time
            // zones, identity settings and the SMS limit row.
            context.SaveChanges();

            Log.Debug("Seeding Done");
        }

        /// <summary>
        /// Ensures two roles: one with fixed permissions and one named Global User. One timestamp
        /// is shared, so Created and LastModified are equal.
        /// </summary>
        private void AddDefaultRoles(ApplicationDbContext context)
        {
            var timeStamp = DateTimeOffset.UtcNow;
            // Checked by the flag, not the name, so a renamed fixed-permission role still counts
            // and no second Administrator is added.
            if (!context.SecurityRoles.Any(r => r.FixedPermissions))
            {
                var role = new SecurityRole
                {
                    Name = "Administrator",
                    ExternalId = Guid.NewGuid().ToString(),
                    Created = timeStamp,
                    LastModified = timeStamp,
                    FixedPermissions = true
                };

                context.SecurityRoles.Add(role);
            }

            if (!context.SecurityRoles.Any(r => r.Name == "Global User"))
            {
                var role = new SecurityRole
                {
                    Name = "Global User",
                    ExternalId = Guid.NewGuid().ToString(),
                    Created = timeStamp,
                    LastModified = timeStamp,
                    FixedPermissions = false
                };

                context.SecurityRoles.Add(role);
            }

            // Saved here so both roles have Ids before role permissions and the default role
            // setting refer to them.
            context.SaveChanges();
        }

        /// <summary>
        /// Adds one Permission row for each PermissionTypes enum value not yet stored, so new enum
        /// members appear on the next seed.
        /// </summary>
        private void AddDefaultPermissions(ApplicationDbContext context)
        {
            foreach (var permissionType in (PermissionTypes[]) Enum.GetValues(typeof(PermissionTypes)))
            {
                // Find looks up by primary key, so the enum value itself is used as the key here.
                if (context.Permissions.Find(permissionType) == null)
                {
                    var permission = new Permission {PermissionType = permissionType};
                    context.Permissions.Add(permission);
                }
            }

            context.SaveChanges();
        }

        /// <summary>
        /// Links the given role to every stored permission it lacks, using GetAccessLevel for the
        /// level. Existing links keep their level, so later edits to a role's access are not
        /// overwritten.
        /// </summary>
        private void AddDefaultRolePermissions(ApplicationDbContext context, SecurityRole role)
        {
            foreach (var permission in context.Permissions.ToList())
            {
                // Compares by RoleId and PermissionType so that the check runs as a database query
                // over stored rows.
                if (!context.RolePermissions.Any(x =>
                    x.RoleId == role.Id && x.PermissionType == permission.PermissionType))
                {
                    var rolePermission = new RolePermission
                    {
                        Permission = permission,
                        Role = role,
                        AccessLevel = GetAccessLevel(role, permission.PermissionType)
                    };

                    context.RolePermissions.Add(rolePermission);
                }
            }

            context.SaveChanges();
        }

        /// <summary>
        /// Maps a role and permission to a default access level. For example, a fixed-permission
        /// role gets Full for every permission; Global User gets Full for RemoteControl, View for
        /// Reports and None for any unlisted type.
        /// </summary>
        private FunctionPermissions GetAccessLevel(SecurityRole role, PermissionTypes permission)
        {
            // Operator precedence groups this as fixed permissions OR (Global User AND one of six
            // listed types), so the name check applies only to the second half.
            if (role.FixedPermissions ||
                role.Name.Equals("Global User") &&
                (permission == PermissionTypes.Devices ||
                 permission == PermissionTypes.DeviceManager ||
                 permission == PermissionTypes.DownloadClientIoTApp ||
                 permission == PermissionTypes.AccessConnectUser ||
                 permission == PermissionTypes.RemoteViewer ||
                 permission == PermissionTypes.RemoteControl))
            {
                return FunctionPermissions.Full;
            }

            // Reports is handled apart from the six types above because Global User gets only View
            // for it, not Full.
            if (role.Name.Equals("Global User") && permission == PermissionTypes.Reports)
            {
                return FunctionPermissions.View;
            }

            return FunctionPermissions.None;
        }

        /// <summary>
        /// Deletes two setting rows by name if present; the deletion is committed by a later
        /// SaveChanges in Seed.
        /// </summary>
        private void RemoveDefaultSettingsForLogsAndDeviceHistory(ApplicationDbContext context)
        {
            var truncationSetting = context.Settings.Where(x => x.Name == "HistoricalDataCollectionConfig").FirstOrDefault();
            if(truncationSetting !=  null)
            {
                context.Settings.Remove(truncationSetting);
            }
            var deviceLogsSetting = context.Settings.Where(x => x.Name == "LoggingCollectionConfig").FirstOrDefault();
            if (deviceLogsSetting != null)
            {
                context.Settings.Remove(deviceLogsSetting);
            }
        }


        /// <summary>
        /// Seeds the config's enabled flag and URL from Config; AddDefaultSetting leaves an
        /// existing row unchanged.
        /// </summary>
        private void AddDefaultMobiControlSetting(ApplicationDbContext context)
        {
            var option = new MobiControlConfig
            {
                Enabled = Config.DBSettingMobiControlEnabled,
                Url = Config.DBSettingMobiControlLink
            };

            AddDefaultSetting(context, "MobiControlConfig", option);
        }

        private void AddDefaultXsightSetting(ApplicationDbContext context)
        {
            var option = new XsightConfig
            {
                Enabled = Config.DBSettingXsightEnabled,
                Url = Config.DBSettingXsightLink
            };

            AddDefaultSetting(context, "XsightConfig", option);
        }

        private void AddDefaultSnapSetting(ApplicationDbContext context)
        {
            var option = new SnapConfig
            {
                Enabled = Config.DBSettingSnapEnabled,
                Url = Config.DBSettingSnapLink
            };

            AddDefaultSetting(context, "SnapConfig", option);
        }

        private void AddDefaultMeasurementSystemSetting(ApplicationDbContext context)
        {
            var option = new MeasurementSystemConfig
            {
                MeasurementSystem = Config.DbSettingMeasurementSystem
            };

            AddDefaultSetting(context, "MeasurementSystemConfig", option);
        }

        private void AddDefaultEmailServerSetting(ApplicationDbContext context)
        {
            // Stored with the config type's own defaults, since no values are set here.
            AddDefaultSetting(context, "EmailServerConfig", new EmailServerConfig());
        }

        private void AddDefaultTransactionTimeoutSetting(ApplicationDbContext context)
        {
            var option = new TransactionTimeoutConfig
            {
                TimeoutValueInMs = Config.DBSettingTransactionTimeout
            };

            AddDefaultSetting(context, "TransactionTimeoutConfig", option);
        }

        private void AddDefaultConnectionPingIntervalSetting(ApplicationDbContext context)
        {
            var option = new ConnectionPingIntervalConfig
            {
                IntervalValueInMin = Config.DBSettingConnectionPingInterval
            };

            AddDefaultSetting(context, "ConnectionPingIntervalConfig", option);
        }

        /// <summary>
        /// Auto logout starts disabled on a new installation.
        /// </summary>
        private void AddDefaultAutoLogoutConfigSetting(ApplicationDbContext context)
        {
            var option = new AutoLogoutConfig
            {
                Enabled =  false
            };

            AddDefaultSetting(context, "AutoLogoutConfig", option);
        }


        private void AddDefaultSMSSetting(ApplicationDbContext context)
        {
            AddDefaultSetting(context, "SMSConfig", new SMSConfig());
        }

        private void AddDefaultLicenseNotificationSetting(ApplicationDbContext context)
        {
            // The stored setting name differs from the type name, so code reading this setting
            // must use this exact string.
            AddDefaultSetting(context, "LicenseNotificationConfigName", new LicenseNotificationConfig());
        }

        /// <summary>
        /// Builds the full default truncation config, then either inserts it, fills the missing
        /// sections of a stored config, or leaves a complete stored config alone.
        /// </summary>
        private void AddDefaultDatabaseTruncationSetting(ApplicationDbContext context)
        {
            var option = new DatabaseTruncationConfig
            {
                DeleteArchivesTimeValue = 12,
                DeleteArchivesTimeUnit = TimeUnit.Months,
                DeviceHistory = new TruncationSettings
                {
                    Enabled = true,
                    SizeInGb = 8,
                    TimeUnit = TimeUnit.Months,
                    TimeValue = 1
                },
                SystemLogs = new TruncationSettings
                {
                    Enabled = true,
                    SizeInGb = 1,
                    TimeUnit = TimeUnit.Months,
                    TimeValue = 1
                },
                RuleHistory = new TruncationSettings
                {
                    Enabled = true, 
                    SizeInGb = 1,
                    TimeUnit = TimeUnit.Months, 
                    TimeValue = 1
                },
                AuditHistory = new TruncationSettings
                {
                    Enabled = true,
                    SizeInGb = 1,
                    TimeUnit = TimeUnit.Months,
                    TimeValue = 1
                }
            };

            // A stored config is compared section by section; top-level values such as the archive
            // deletion time are kept as stored.
            var setting = context.Settings.FirstOrDefault(x => x.Name == "DatabaseTruncationConfig");
            if (setting != null)
            {
                var current = JsonConvert.DeserializeObject<DatabaseTruncationConfig>(setting.Json);
                var updated = false;
                // Each missing section is filled from the matching default above. For example, a
                // stored config without AuditHistory gets Enabled true, 1 GB and a one-month
                // limit, while its other sections stay unchanged.
                if (current.AuditHistory == null)
                {
                    current.AuditHistory = new TruncationSettings();
                    DbTruncationConfigHelper.CopyTo(option.AuditHistory, current.AuditHistory);
                    updated = true;
                }

                if (current.DeviceHistory == null)
                {
                    current.DeviceHistory = new TruncationSettings();
                    DbTruncationConfigHelper.CopyTo(option.DeviceHistory, current.DeviceHistory);
                    updated = true;
                }

                if (current.RuleHistory == null)
                {
                    current.RuleHistory = new TruncationSettings();
                    DbTruncationConfigHelper.CopyTo(option.RuleHistory, current.RuleHistory);
                    updated = true;
                }

                if (current.SystemLogs == null)
                {
                    current.SystemLogs = new TruncationSettings();
                    DbTruncationConfigHelper.CopyTo(option.SystemLogs, current.SystemLogs);
                    updated = true;
                }
                // Nothing missing means no write at all; otherwise the patched stored config
                // replaces the defaults as the value written.
                if (updated)
                {
                    option = current;
                }
                else
                {
                    return;
                }
            }

            // forceUpdate is needed because the row may already exist; on a new database this
            // simply inserts the defaults.
            AddDefaultSetting(context, "DatabaseTruncationConfig", option, true);
        }

        private void AddDefaultRegistryServiceSetting(ApplicationDbContext context)
        {
            AddDefaultSetting(context, "RegistryServiceConfigName", new RegistryServiceConfig());
        }

        private void AddDefaultGlobalProxyServiceSetting(ApplicationDbContext context)
        {
            var option = new GlobalProxyConfig
            {
                Enabled = Config.DBSettingGlobalProxyEnabled
            };

            AddDefaultSetting(context, "GlobalProxyConfig", option);
        }

        private void AddDefaultSlackSetting(ApplicationDbContext context)
        {
            AddDefaultSetting(context, "SlackConfig",
                new SlackConfig {Enabled = false, ServerAddress = Config.DBSettingSlackBaseApiAddress});
        }

        private void AddDefaultAuditLogSetting(ApplicationDbContext context)
        {
            AddDefaultSetting(context, "AuditLogConfig", new AuditLogConfig {Enabled = true});
        }

        private void AddDefaultAccessControlPolicySetting(ApplicationDbContext context)
        {
            AddDefaultSetting(context, "AccessControlPolicyConfig", new AccessControlPolicyConfig
            {
                EnableFailedLoginLockout = true,
                FailedLoginAttemptsAllowed = 5,
                EnableAutoResetLockout = true,
                AutoResetLockoutAfterMinutes = 5
        });
        }
        /// <summary>
        /// Loads every group and replaces each non-breaking space (U+00A0) with a regular space
        /// (U+0020); tracked changes are saved at the end of Seed.
        /// </summary>
        private void RemoveNonBreakingSpaceFromGroupName(ApplicationDbContext context)
        {
            var deviceGroups = context.DeviceGroups.ToList();
            foreach (var devicegroup in deviceGroups)
            {
                devicegroup.GroupName = devicegroup.GroupName.Replace((char) 160, (char) 32);
            }
        }
        
        /// <summary>
        /// Gives every report schedule with no time zone the value UTC; the changes are saved at
        /// the end of Seed.
        /// </summary>
        private void UpdateNullTimeZoneReportSchedules(ApplicationDbContext context)
        {
            var reportSchedules = context.ReportSchedule.Where(x => x.TimeZoneId.Equals(null)).ToList();
            foreach (var schedule in reportSchedules)
            {
                schedule.TimeZoneId = "UTC";
            }
        }


        /// <summary>
        /// Adds one SMS limit row only when the table is empty, with the counter at zero and no
        /// alert sent.
        /// </summary>
        private void AddDefaultSmsLimit(ApplicationDbContext context)
        {
            if (!context.SmsLimitInfoes.Any())
            {
                // LastSentDate is set to a fixed past timestamp rather than left unset, so the
                // stored JSON always holds a date.
                var smsLimitConfig = new SMSLimitModel
                {
                    Counter = 0,
                    EmailAlertSent = false,
                    LastSentDate = new DateTimeOffset(1975, 1, 1, 1, 1, 1, TimeSpan.FromHours(1))
                };
                var defaultSmsLimitInfo = new SmsLimitInfo
                    {SmsLimitJsonInfo = JsonConvert.SerializeObject(smsLimitConfig)};

                context.SmsLimitInfoes.Add(defaultSmsLimitInfo);
            }
        }

        /// <summary>
        /// Inserts a setting row holding the JSON of t when no row has this name; with forceUpdate
        /// it instead overwrites the existing row's JSON. Without forceUpdate an existing row is
        /// never touched.
        /// </summary>
        private void AddDefaultSetting<T>(ApplicationDbContext context, string name, T t, bool forceUpdate=false)
        {
            // Any runs against the database, so it does not see a setting added in this same pass
            // and not yet saved. Calling this twice with one name before a save would add two
            // rows.
            if (context.Settings.Any(p => p.Name == name) == false)
            {
                var setting = new Setting {Name = name, Json = JsonConvert.SerializeObject(t)};
                context.Settings.Add(setting);
                return;
            }
            // Reached only when the row exists; the lookup repeats the query and updates the first
            // match.
            if (forceUpdate)
            {
                var setting = context.Settings.Where(p => p.Name == name).FirstOrDefault();
                if(setting !=  null)
                {
                    setting.Json = JsonConvert.SerializeObject(t);
                }
            }
        }

        /// <summary>
        /// Creates and saves one device group, with no owning user and an optional parent.
        /// </summary>
        private DeviceGroup AddDefaultGroup(ApplicationDbContext context, string groupName, string description,
            int? parentId = null)
        {
            var group = new DeviceGroup
            {
                GroupName = groupName,
                Description = description,
                CreationDate = DateTimeOffset.UtcNow,
                UserId = null,
                ParentId = parentId
            };
            var dbGroup = context.DeviceGroups.Add(group);

            // Saved at once so the database-generated Id is available when this group is passed as
            // a parent.
            context.SaveChanges();

            return dbGroup;
        }

        /// <summary>
        /// Adds one identity settings row only when none exists, typed as OpenID Connect, with
        /// enabled flag and URI taken from Config.
        /// </summary>
        private void AddDefaultIdentitySetting(ApplicationDbContext context)
        {
            if (!context.IdentitySettings.Any())
            {
                var option = new IdentitySettings
                {
                    Enabled = Config.DBSettingIdentityEnabled,
                    IdentityUri = Config.DBSettingIdentityLink,
                    Type = IDPSource.OpenIdConnect.ToString()
                };
                context.IdentitySettings.Add(option);
            }
        }

        /// <summary>
        /// Generates a random container name on each call, but AddDefaultSetting keeps an existing
        /// row, so only the first seed's name is ever stored.
        /// </summary>
        private void AddDefaultRsaKeyContainerSetting(ApplicationDbContext context)
        {
            var option = new RsaKeyContainerConfig {RsaKeyContainerName = GenerateRandomString()};
            AddDefaultSetting(context, "RSAKeyContainerName", option);
        }

        private void AddDefaultUniqueGroupNamesSetting(ApplicationDbContext context)
        {
            var config = new UniqueGroupNamesConfig
            {
                Enabled = false
            };

            AddDefaultSetting(context, "UniqueGroupNamesConfig", config);
        }

        /// <summary>
        /// Keeps the default role setting in its Id-based form. An existing setting holding a role
        /// name is rewritten with that role's Id; with no setting at all, the Global User role's Id
        /// is used.
        /// </summary>
        private void AddDefaultDefaultRoleConfigSetting(ApplicationDbContext context)
        {
            int? defaultRoleId = null;
            var forceUpdate = false;

            var currentDefaultRoleSetting = context.Settings.Where(p => p.Name == "DefaultRoleConfig").FirstOrDefault();
            if (currentDefaultRoleSetting != null)
            {
                // Parsed loosely because the stored JSON may be the older shape holding
                // defaultRoleName rather than DefaultRoleConfig.
                dynamic currentDefaultRiles = JsonConvert.DeserializeObject(currentDefaultRoleSetting.Json);            

                // The overwrite is forced only when the name resolves to a role. A setting with no
                // name, or an unknown name, is left as stored, because AddDefaultSetting skips
                // existing rows.
                if (currentDefaultRiles.defaultRoleName != null)
                {
                    string roleName = currentDefaultRiles.defaultRoleName;
                    var globalRole = context.SecurityRoles.Where(r => r.Name == roleName).FirstOrDefault();
                    if (globalRole != null)
                    {
                        defaultRoleId = globalRole.Id;
                        forceUpdate = true;
                    }
                }
            }
            else
            {
                // Global User was created and saved by AddDefaultRoles, so its Id is normally
                // available here; if it is missing, the default role Id stays null.
                var globalRole = context.SecurityRoles.Where(r => r.Name == "Global User").FirstOrDefault();
                if (globalRole != null)
                    defaultRoleId = globalRole.Id;
            }

            var defaultRoleSetting = new DefaultRoleConfig
            {
                DefaultRoleId = defaultRoleId
            };

            AddDefaultSetting(context, "DefaultRoleConfig", defaultRoleSetting, forceUpdate);
        }

        private void AddDefaultPasswordSecuritySetting(ApplicationDbContext context)
        {
            var config = new PasswordSecurityConfig
            {
                MinimumLength = 8,
                UppercaseRequired = true,
                LowercaseRequired = true
            };

            AddDefaultSetting(context, "PasswordSecurityConfig", config);
        }

        private void AddDefaultDeviceLogsSetting(ApplicationDbContext context)
        {
            AddDefaultSetting(context, "DeviceLogsConfig", new DeviceLogsConfig());
        }

        /// <summary>
        /// Sets the type to OpenID Connect on every stored identity settings row whose Type is null
        /// or empty; rows with a type are unchanged.
        /// </summary>
        private void AddDefaultIdentitySettingsType(ApplicationDbContext context)
        {
            var openIdConnect = IDPSource.OpenIdConnect.ToString();
            foreach (var setting in context.IdentitySettings.ToList())
            {
                if (string.IsNullOrEmpty(setting.Type))
                {
                    setting.Type = openIdConnect;
                    // AddOrUpdate marks the changed row for update by key; it is saved at the end
                    // of Seed.
                    context.IdentitySettings.AddOrUpdate(setting);
                }
            }
        }

        /// <summary>
        /// Loads and removes every row named AssistConfig or InsightConfig; an empty result removes
        /// nothing.
        /// </summary>
        private void RemoveAssistInsightSettings(ApplicationDbContext context)
        {
            var entitiesToRemove = context.Settings.Where(x => x.Name == "AssistConfig" || x.Name == "InsightConfig")
                .ToList();

            context.Settings.RemoveRange(entitiesToRemove);
        }

        /// <summary>
        /// Builds a 100-character string of uppercase letters from a Random seeded by the clock.
        /// </summary>
        private string GenerateRandomString()
        {
            var sb = new StringBuilder();
            var random = new Random();
            for (var i = 0; i < 100; i++)
            {
                random.Next();
                // Next(1, 26) returns 1 to 25, so adding 65 gives 66 to 90, which are the letters
                // B through Z.
                var ch = Convert.ToChar(random.Next(1, 26) + 65);
                sb.Append(ch);
            }
            return sb.ToString();
        }


        private void AddDefaultApplicationConfigs(ApplicationDbContext context)
        {
            // This is a dictionary of config key/value pairs that defines the entire application configuration database.
            var defaultConfigs = MsAppConfigDefaults.Configs;

            // Deferred query over the default keys, used by the database query below as its key
            // filter.
            var configKeys = defaultConfigs.Select(x => x.Key);

            //  An app config may already exist in the DB. In that case we don't want to override it.
            var existingKeys = context.AppplicationConfigs.Select(x => x.Key).Where(keyInDb => configKeys.Contains(keyInDb));

            //  Create a list of entities to insert into the app config db by taking the default config dictionary
            //  and removing all items that are already in the DB.
            var entitiesToAdd = defaultConfigs
                .Where(x => !existingKeys.Contains(x.Key))
                .Select(kvp => new ApplicationConfig(kvp.Key, kvp.Value));

            // Enumerating entitiesToAdd here runs the filter against the database, so only keys
            // not yet stored are added and then saved.
            context.AppplicationConfigs.AddRange(entitiesToAdd);
            context.SaveChanges();
        }

        /// <summary>
        /// Moves the certificate file named in this setting into the setting's JSON as Base64,
        /// deletes the file, and writes the setting back.
        /// </summary>
        private void MoveMobiControlCertificateFileToDb(ApplicationDbContext context)
        {
            var setting = context.Settings.FirstOrDefault(p => p.Name == "MobiControlConfig");
            if (setting != null)
            {
                dynamic current = JsonConvert.DeserializeObject(setting.Json);

                // Runs only when the stored JSON has no certificateBase64 property; a JSON object
                // indexer gives C# null just for an absent property.
                if (ReferenceEquals(current?["certificateBase64"], null))
                {
                    string certFilePath = current.certificateFilePath;
                    string certFileBase64 = null;
                    string certFileName = null;

                    // ReSharper disable once ConditionIsAlwaysTrueOrFalse
                    if (File.Exists(certFilePath))
                    {
                        // File.Exists returns false for a null or missing path, so then no read is
                        // tried and null content and name are written back.
                        try
                        {
                            var fileContents = File.ReadAllBytes(certFilePath);
                            // The thumbprint result is not kept, but the call runs before the
                            // delete, so a file it throws on is kept and no content is stored.
                            CertificateUtilitiesLite.GetThumbprintFromCertificateData(fileContents);
                            certFileName = Path.GetFileName(certFilePath);
                            certFileBase64 = Convert.ToBase64String(fileContents);
                            // The file is deleted only after its bytes are in memory; if the later
                            // write fails, the content exists only in this pending update.
                            File.Delete(certFilePath);
                        }
                        catch (Exception ex)
                        {
                            Log.Error("Exception when moving cert to db for MobiControlConfig", ex);
                        }
                    }

                    // Rebuilt from the stored JSON so all other fields are kept, with only the
                    // certificate content and name replaced.
                    var option = JsonConvert.DeserializeObject<MobiControlConfig>(setting.Json);
                    option.CertificateBase64 = certFileBase64;
                    option.CertificateFileName = certFileName;

                    //  update only in case previous update didn't set certificate content data in DB
                    AddDefaultSetting(context, "MobiControlConfig", option, true);
                    // Saved at once, which also commits any other changes the earlier Seed steps
                    // left pending.
                    context.SaveChanges();
                }
            };
        }

        /// <summary>
        /// Same flow as the first certificate move, applied to the registry service setting.
        /// </summary>
        private void MoveRegistryCertificateFileToDb(ApplicationDbContext context)
        {
            var setting = context.Settings.FirstOrDefault(p => p.Name == "RegistryServiceConfigName");
            if (setting != null)
            {
                dynamic current = JsonConvert.DeserializeObject(setting.Json);

                if (ReferenceEquals(current?["certificateBase64"], null))
                {
                    string certFilePath = current.certificateFilePath;
                    string certFileBase64 = null;
                    string certFileName = null;

                    // Here File.Exists again screens out a null or missing path before any read.
                    if (File.Exists(certFilePath))
                    {
                        try
                        {
                            var fileContents = File.ReadAllBytes(certFilePath);
                            // Runs before the delete, so a file it throws on is left in place and
                            // logged.
                            CertificateUtilitiesLite.GetThumbprintFromCertificateData(fileContents);
                            certFileName = Path.GetFileName(certFilePath);
                            certFileBase64 = Convert.ToBase64String(fileContents);
                            File.Delete(certFilePath);
                        }
                        catch (Exception ex)
                        {
                            Log.Error("Exception when moving cert to db for RegistryServiceConfigName", ex);
                        }
                    }

                    var option = JsonConvert.DeserializeObject<RegistryServiceConfig>(setting.Json);
                    option.CertificateBase64 = certFileBase64;
                    option.CertificateFileName = certFileName;

                    //  update only in case previous update didn't set certificate content data in DB
                    AddDefaultSetting(context, "RegistryServiceConfigName", option, true);
                    context.SaveChanges();
                }
            };
        }

        /// <summary>
        /// Like the other certificate moves, but also records a new file path derived from the
        /// certificate's thumbprint.
        /// </summary>
        private void MoveXsightCertificateFileToDb(ApplicationDbContext context)
        {
            var setting = context.Settings.FirstOrDefault(p => p.Name == "XsightConfig");
            if (setting != null)
            {
                dynamic current = JsonConvert.DeserializeObject(setting.Json);

                if (ReferenceEquals(current?["certificateBase64"], null))
                {
                    string certFilePath = current.certificateFilePath;
                    string certFileBase64 = null;
                    string certFileName = null;

                    if (File.Exists(certFilePath))
                    {
                        try
                        {
                            var fileContents = File.ReadAllBytes(certFilePath);
                            // Unlike the other two moves, the thumbprint is kept here to name the
                            // new certificate path.
                            var certFileThumbprint = CertificateUtilitiesLite.GetThumbprintFromCertificateData(fileContents);
                            certFileName = Path.GetFileName(certFilePath);
                            certFileBase64 = Convert.ToBase64String(fileContents);
                            File.Delete(certFilePath);
                            // Set only after a successful read and delete. If anything throws
                            // first, the original path is kept and written back.
                            certFilePath = Path.Combine(Paths.GetPathXsightCertificate(), certFileThumbprint + ".cer");
                        }
                        catch (Exception ex)
                        {
                            Log.Error("Exception when moving cert to db for XsightConfig", ex);
                        }
                    }

                    var option = JsonConvert.DeserializeObject<XsightConfig>(setting.Json);
                    option.CertificateBase64 = certFileBase64;
                    option.CertificateFileName = certFileName;
                    // Also writes the path, so the stored config points at the thumbprint-named
                    // file when the move succeeded.
                    option.CertificateFilePath = certFilePath;

                    //  update only in case previous update didn't set certificate content data in DB
                    AddDefaultSetting(context, "XsightConfig", option, true);
                    context.SaveChanges();
                }
            };
        }
    }
}
