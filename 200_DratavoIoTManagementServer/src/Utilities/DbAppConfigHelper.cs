/*
 * Builds SQL Server connection strings for the management server's databases, checks that they
 * connect, and decides which database-related app setting overrides get saved.
 * BuildVerifyMsConnectionString reads the AppSettings section, decrypts the stored password and
 * checks the main database. ValidateAndApplyAppConfigs merges the overrides with the running
 * MSParameterInfo values and rebuilds the strings for five databases. When any string differs, it
 * checks all of them in parallel and swaps the plain password for an encrypted one before saving
 * through AppSettingsUtilities. Its result carries success, the onlyDbMigration flag and the
 * orchestration actions gathered on the way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.ManagementServer.ConfigurationProviders;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.Services.ClusterOrchestration;
using Dratavo.IoT.ManagementServer.Services.Encryption;

namespace Dratavo.IoT.ManagementServer.Utilities
{
    public class DbAppConfigHelper
    {
        /// <summary>
        /// Reflection on the running type initializer yields this class as the log context.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

        #region <// builders     >

        /// <summary>
        ///     Builds a connection string for verifying the ManagementServer database.
        ///     This method reads AppConfigDbSettings from the provided configuration,
        ///     decrypts the secured password to obtain the plain password,
        ///     and then builds the SQL connection string using domain authentication if enabled,
        ///     or standard credentials otherwise. The connection string uses the "DRATAVOConnectMS"
        ///     application name. A failed availability check of the main database is logged.
        /// </summary>
        /// <param name="configurationFromFile"> Configuration object loaded from the AppSettings configuration file. </param>
        /// <returns> A SQL connection string based on the provided settings. </returns>
        public static string BuildVerifyMsConnectionString(IConfigurationRoot configurationFromFile)
        {
            // The settings and the password protector come from the same AppSettings section, and
            // DbPasswordSecured is decrypted only inside the builder call.
            var configDbSettings = configurationFromFile.GetSection("AppSettings").Get<AppConfigDbSettings>()!;
            var passwordProtector = NgEncryptionHelper.GetCertificateBasedAesProtector(configurationFromFile.GetSection("AppSettings"));
            // The builder returns two forms: a usable string for connecting and a loggable string,
            // which is the only form written to the log.
            var (connectionStringUseable, connectionStringLoggable) = SQLHelper.BuildSQLConnectionString(configDbSettings.UseWindowsIntegratedSecurity, configDbSettings.DbServerName, configDbSettings.DbName, configDbSettings.DbUserId, passwordProtector.Decrypt(configDbSettings.DbPasswordSecured), "DRATAVOConnectMS");
            if (!DatabaseConnectionHelper.IsSqlMainDatabaseAvailable(
                    connectionStringUseable,
                    connectionStringLoggable,
                    0,
                    out var errorMessage))
            {
                var message = $"Cannot connect to {"dbName"} db using new connection string: {connectionStringLoggable}";
                Log.Error(message);
            }

            // A failed check is only logged, so the usable string is returned either way.
            return connectionStringUseable;
        }

        #endregion

        #region <// validation & modification     >

        /// <summary> Validates and applies the new database connection related configs if any. </summary>
        /// <returns> The result of the update, including whether it was successful. </returns>
        public static ComponentAppSettingUpdateResult ValidateAndApplyAppConfigs(
            Dictionary<string, string> configOverrides,
            bool onlyValidate,
            bool acceptWithoutValidation,
            string connectionStringAppName,
            int sqlTimeoutSeconds,
            IEncryptionService encryptionService)
        {
            // The method works on a copy, so the removals and the password swap below never touch
            // the caller's dictionary.
            var correctedConfigs = configOverrides.ToDictionary();

            // Flags are combined with |=. onlyDbMigration stays true unless a connection string
            // actually changed, which includes the case where no database key was sent.
            OrchestrationResponseAction onActionRequired = OrchestrationResponseAction.None;
            bool onlyDbMigration = true;
            // This block runs only when at least one DbRelatedConfigs key is present. Any value
            // that is not overridden falls back to the running MSParameterInfo setting.
            if (MsAppConfigConstants.DbRelatedConfigs.Any(correctedConfigs.ContainsKey))
            {
                Log.Information("Received db connection string related configs");
                var sqlUseWindowsIntegratedSecurity = MSParameterInfo.SqlUseWindowsIntegratedSecurity;
                if (correctedConfigs.TryGetValue("useWindowsIntegratedSecurity", out var serverNameStr))
                {
                    // On text it cannot parse, bool.TryParse leaves false, so integrated security
                    // is turned off rather than kept at its current value.
                    bool.TryParse(serverNameStr, out sqlUseWindowsIntegratedSecurity);
                }

                var sqlStartupRetryTimeMs = MSParameterInfo.SqlStartupRetryTimeMs;
                if (correctedConfigs.TryGetValue("dbStartupRetryTimeMs", out var startupRetryTimeMsStr))
                {
                    int.TryParse(startupRetryTimeMsStr, out sqlStartupRetryTimeMs);
                }

                var sqlServerName = correctedConfigs.GetValueOrDefault("dbServerName", MSParameterInfo.SqlServerName);
                var sqlUserId = correctedConfigs.GetValueOrDefault("dbUserId", MSParameterInfo.SqlUserId);
                var sqlPassword = correctedConfigs.GetValueOrDefault("dbPassword", MSParameterInfo.SqlPassword);

                // Without an override, the timeout falls back to the sqlTimeoutSeconds argument as
                // text, so both paths go through ConvertSecondsToInt.
                var sqlCommandTimeoutInSec = correctedConfigs.GetValueOrDefault("sqlCommandTimeoutInSec", sqlTimeoutSeconds.ToString()).ConvertSecondsToInt();

                // There is one container each for the main, history, logging, DTD and audit
                // databases. The main and DTD checks are synchronous, so they are wrapped in
                // completed ValueTasks.
                var configData = new List<DbCheckContainer>
                {
                    new(correctedConfigs.GetValueOrDefault("dbName", MSParameterInfo.SqlDbMsName),
                        MSParameterInfo.SqlConnectionStringMain,
                        cs => new ValueTask<bool>(DatabaseConnectionHelper.IsSqlMainDatabaseAvailable(cs.connectionStringUseable, cs.connectionStringLoggable, 0, out _))),
                    new(correctedConfigs.GetValueOrDefault("dbHistoryName", MSParameterInfo.SqlDbHistoryName),
                        MSParameterInfo.SqlConnectionStringHistorical,
                        cs => DatabaseConnectionHelper.IsSqlDatabaseAvailableAsync(cs.connectionStringUseable, cs.connectionStringLoggable)),
                    new(correctedConfigs.GetValueOrDefault("dbLoggingName", MSParameterInfo.SqlDbLoggingName),
                        MSParameterInfo.SqlConnectionStringLogging,
                        cs => DatabaseConnectionHelper.IsSqlDatabaseAvailableAsync(cs.connectionStringUseable, cs.connectionStringLoggable)),
                    new(correctedConfigs.GetValueOrDefault("dbDtdName", MSParameterInfo.SqlDbDtdName),
                        MSParameterInfo.SqlConnectionStringDtd,
                        cs => new ValueTask<bool>(DatabaseConnectionHelper.IsSqlDtdDatabaseAvailable(cs.connectionStringUseable, cs.connectionStringLoggable, 0))),
                    new(correctedConfigs.GetValueOrDefault("dbAuditName", MSParameterInfo.SqlDbAuditName),
                        MSParameterInfo.SqlConnectionStringAudit,
                        cs => DatabaseConnectionHelper.IsSqlDatabaseAvailableAsync(cs.connectionStringUseable, cs.connectionStringLoggable))
                };

                foreach (var container in configData)
                {
                    // Server, credentials, app name and timeout are the same for all five strings;
                    // only the database name differs per container.
                    var (connectionStringUseable, connectionStringLoggable) = SQLHelper.BuildSQLConnectionString(
                        sqlUseWindowsIntegratedSecurity,
                        sqlServerName,
                        container.DbName,
                        sqlUserId,
                        sqlPassword,
                        connectionStringAppName,
                        cmdTimeout: sqlCommandTimeoutInSec);

                    container.NewValue = new ConnectionStrings(connectionStringUseable, connectionStringLoggable);
                    // Only the usable form is compared, using ordinal string equality; differences
                    // in the loggable form alone do not count as a change.
                    container.HasChanged = container.ExistingValue.connectionStringUseable != container.NewValue.connectionStringUseable;
                }

                bool dbSuccess = true;
                if (configData.Any(x => x.HasChanged))
                {
                    onlyDbMigration = false;
                    // Once any string differs, all five databases are checked, unchanged ones
                    // included, each on its own pool task. WaitAll blocks this thread until every
                    // check ends, and it throws an AggregateException if a check throws.
                    Task.WaitAll(configData.Select(x => Task.Run(async () =>
                    {
                        if (await x.CheckAvailability(x.NewValue))
                        {
                            return;
                        }

                        var message = $"Cannot connect to {x.DbName} db using new connection string: {x.NewValue.connectionStringLoggable}";
                        Log.Error(message);
                        // Tasks only ever set the shared flag to false, so a single failed check
                        // fails the whole result.
                        dbSuccess = false;
                    })).ToArray());
                    // A reload is requested whenever a string changed, even if a check failed.
                    onActionRequired |= OrchestrationResponseAction.ReloadComponent;
                    if (!dbSuccess)
                    {
                        onActionRequired |= OrchestrationResponseAction.NotifyBossDbConnectionLost;
                        // With acceptWithoutValidation set, the failure is reported through
                        // NotifyBossDbConnectionLost but saving continues; otherwise nothing is
                        // saved.
                        if (!acceptWithoutValidation)
                        {
                            return new ComponentAppSettingUpdateResult(false, onlyDbMigration, onActionRequired);
                        }
                    }

                    // Without a dbPassword override, the running password is encrypted, so
                    // changing only the server name still writes dbPasswordSecured. Add throws if
                    // the overrides already hold that key.
                    string securedPassword = encryptionService.EncryptForConfig(sqlPassword);
                    //remove db password and add db password secured before actual saving config
                    correctedConfigs.Remove("dbPassword");
                    correctedConfigs.Add("dbPasswordSecured", securedPassword);
                }
                else
                {
                    Log.Information("No changes in db related configs");
                    //remove db related configs as they have no updates
                    foreach (string key in MsAppConfigConstants.DbRelatedConfigs)
                    {
                        correctedConfigs.Remove(key);
                    }
                }
            }

            // Saving is skipped under onlyValidate or when nothing remains. For example, overrides
            // holding only the current dbServerName are all removed above, so the count is 0 and
            // the call still returns success.
            if (!onlyValidate && correctedConfigs.Count > 0 && !AppSettingsUtilities.TryUpdateCustomAppConfigData(correctedConfigs))
            {
                Log.Error("Fail to save AppSettings config file");
                // A failed save keeps the flags gathered so far, such as ReloadComponent.
                return new ComponentAppSettingUpdateResult(false, onlyDbMigration, onActionRequired);
            }

            return new ComponentAppSettingUpdateResult(true, onlyDbMigration, onActionRequired);
        }

        /// <summary> Container structure to simplify DB code </summary>
        private class DbCheckContainer(string DbName, ConnectionStrings ExistingValue, Func<ConnectionStrings, ValueTask<bool>> CheckAvailability)
        {
            public string DbName { get; init; } = DbName;
            /// <summary>
            /// ExistingValue is the running connection string pair taken from MSParameterInfo.
            /// </summary>
            public ConnectionStrings ExistingValue { get; init; } = ExistingValue;
            public Func<ConnectionStrings, ValueTask<bool>> CheckAvailability { get; init; } = CheckAvailability;

            /// <summary>
            /// The building loop sets NewValue and HasChanged before the availability checks read
            /// them.
            /// </summary>
            public ConnectionStrings NewValue { get; set; }
            public bool HasChanged { get; set; }
        }

        #endregion
    }
}
