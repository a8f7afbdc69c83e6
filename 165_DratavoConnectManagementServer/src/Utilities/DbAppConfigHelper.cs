/*
 * Builds SQL Server connection strings from settings and checks the databases behind them.
 * BuildVerifyMsConnectionString works from the AppSettings section of a configuration root and
 * decrypts the stored password. ValidateAndApplyAppConfigs rebuilds the connection string for each
 * of five databases from override values or current MSParameterInfo values. When any string
 * differs, it probes all five in parallel. It then saves the overrides, with the password replaced
 * by its encrypted form. Its result reports success, whether database settings changed, and which
 * orchestration actions the caller should take.
 */
using Microsoft.Extensions.Configuration;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.ManagementServer.ConfigurationProviders;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Services.ClusterOrchestration;
using Dratavo.Connect.ManagementServer.Services.Encryption;

namespace Dratavo.Connect.ManagementServer.Utilities;

public class DbAppConfigHelper
{
    private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// A failed connection check is only logged, and the string is returned either way, so a
    /// returned value is no proof that the database is reachable.
    /// </summary>
    public static string BuildVerifyMsConnectionString(IConfigurationRoot configurationFromFile)
    {
        var dbConfig = configurationFromFile.GetSection("AppSettings").Get<AppConfigDbSettings>()!;
        var baseProtector = NgEncryptionHelper.GetCertificateBasedAesProtector(configurationFromFile.GetSection("AppSettings"));
        var (connectionStringUseable, connectionStringLoggable) = SQLHelper.BuildSQLConnectionString(
            dbConfig.UseWindowsIntegratedSecurity,
            dbConfig.DbServerName,
            dbConfig.DbName,
            dbConfig.DbUserId,
            baseProtector.Decrypt(dbConfig.DbPasswordSecured),
            "DRATAVOConnectMS");

        if (!DatabaseConnectionHelper.IsSqlMainDatabaseAvailable(connectionStringUseable, connectionStringLoggable, 0, out _))
        {
            var error = $"Cannot connect to {dbConfig.DbName} db using new connection string: {connectionStringLoggable}";
            Log.Error(error);
        }

        return connectionStringUseable;
    }

    /// <summary>
    /// Holds one database's name, its current connection strings and its availability probe. The
    /// build loop fills NewValue and HasChanged before any probe runs.
    /// </summary>
    private class DbCheckContainer
    {
        public DbCheckContainer(string dbName, ConnectionStrings existingValue, Func<ConnectionStrings, ValueTask<bool>> checkAvailability)
        {
            DbName = dbName;
            ExistingValue = existingValue;
            CheckAvailability = checkAvailability;
        }

        public string DbName { get; init; }

        public ConnectionStrings ExistingValue { get; init; }

        public Func<ConnectionStrings, ValueTask<bool>> CheckAvailability { get; init; }

        public ConnectionStrings? NewValue { get; set; }

        public bool HasChanged { get; set; }
    }

    /// <summary>
    /// With onlyValidate set, every check runs but nothing is saved. With acceptWithoutValidation
    /// set, a failed connection probe still leads to saving, with the lost-connection action
    /// flagged.
    /// </summary>
    public static ComponentAppSettingUpdateResult ValidateAndApplyAppConfigs(Dictionary<string, string> configOverrides, bool onlyValidate, bool acceptWithoutValidation, string connectionStringAppName, int sqlTimeoutSeconds, IEncryptionService encryptionService)
    {
        // Works on a copy, so removing or replacing keys below leaves the caller's dictionary
        // unchanged.
        var configOverridesDictionary = configOverrides.ToDictionary();
        var dynamicActionNeeded = OrchestrationResponseAction.None;
        var noDbChanges = true;
        if (MsAppConfigConstants.DbRelatedConfigs.Any(configOverridesDictionary.ContainsKey))
        {
            Log.Information("Received db connection string related configs");

            var useWindowsIntegratedSecurity = MSParameterInfo.SqlUseWindowsIntegratedSecurity;
            // If the value can't be parsed, TryParse writes false rather than keeping the current
            // setting.
            if (configOverridesDictionary.TryGetValue("useWindowsIntegratedSecurity", out var setting))
                bool.TryParse(setting, out useWindowsIntegratedSecurity);
            var dbStartupRetryTimeMs = MSParameterInfo.SqlStartupRetryTimeMs;
            if (configOverridesDictionary.TryGetValue("dbStartupRetryTimeMs", out setting))
                int.TryParse(setting, out dbStartupRetryTimeMs);

            var serverName = configOverridesDictionary.GetValueOrDefault("dbServerName", MSParameterInfo.SqlServerName);
            var userId = configOverridesDictionary.GetValueOrDefault("dbUserId", MSParameterInfo.SqlUserId);
            var password = configOverridesDictionary.GetValueOrDefault("dbPassword", MSParameterInfo.SqlPassword);
            // The fallback is the caller's timeout as text, so ConvertSecondsToInt always receives
            // a string.
            var sqlCommandTimeoutInSec = configOverridesDictionary.GetValueOrDefault("sqlCommandTimeoutInSec", sqlTimeoutSeconds.ToString()).ConvertSecondsToInt();

            // The main and DTD probes are synchronous and are wrapped with ValueTask.FromResult.
            // The other three are already asynchronous, so all five share one delegate type.
            var databasesToCheck = new List<DbCheckContainer>
            {
                new DbCheckContainer(
                    configOverridesDictionary.GetValueOrDefault("dbName", MSParameterInfo.SqlDbMsName),
                    MSParameterInfo.SqlConnectionStringMain,
                    cs => ValueTask.FromResult(DatabaseConnectionHelper.IsSqlMainDatabaseAvailable(cs.connectionStringUseable, cs.connectionStringLoggable, 0, out _))),
                new DbCheckContainer(
                    configOverridesDictionary.GetValueOrDefault("dbHistoryName", MSParameterInfo.SqlDbHistoryName),
                    MSParameterInfo.SqlConnectionStringHistorical,
                    cs => DatabaseConnectionHelper.IsSqlDatabaseAvailableAsync(cs.connectionStringUseable, cs.connectionStringLoggable, false)),
                new DbCheckContainer(
                    configOverridesDictionary.GetValueOrDefault("dbLoggingName", MSParameterInfo.SqlDbLoggingName),
                    MSParameterInfo.SqlConnectionStringLogging,
                    cs => DatabaseConnectionHelper.IsSqlDatabaseAvailableAsync(cs.connectionStringUseable, cs.connectionStringLoggable, false)),
                new DbCheckContainer(
                    configOverridesDictionary.GetValueOrDefault("dbDtdName", MSParameterInfo.SqlDbDtdName),
                    MSParameterInfo.SqlConnectionStringDtd,
                    cs => ValueTask.FromResult(DatabaseConnectionHelper.IsSqlDtdDatabaseAvailable(cs.connectionStringUseable, cs.connectionStringLoggable, 0))),
                new DbCheckContainer(
                    configOverridesDictionary.GetValueOrDefault("dbAuditName", MSParameterInfo.SqlDbAuditName),
                    MSParameterInfo.SqlConnectionStringAudit,
                    cs => DatabaseConnectionHelper.IsSqlDatabaseAvailableAsync(cs.connectionStringUseable, cs.connectionStringLoggable, false)),
            };

            foreach (var databaseToCheck in databasesToCheck)
            {
                var (connectionStringUseable, connectionStringLoggable) = SQLHelper.BuildSQLConnectionString(
                    useWindowsIntegratedSecurity,
                    serverName,
                    databaseToCheck.DbName,
                    userId,
                    password,
                    connectionStringAppName,
                    null,
                    sqlCommandTimeoutInSec);

                databaseToCheck.NewValue = new ConnectionStrings(connectionStringUseable, connectionStringLoggable);
                // Only the usable string is compared. A change in any one database causes every
                // database to be probed below. For example, an override of dbServerName alone
                // changes all five strings.
                databaseToCheck.HasChanged = databaseToCheck.ExistingValue.connectionStringUseable != databaseToCheck.NewValue.connectionStringUseable;
            }


            var dbSuccess = true;
            if (databasesToCheck.Any(x => x.HasChanged))
            {
                noDbChanges = false;
                // Task.WaitAll blocks the calling thread until every probe finishes. Each failing
                // probe logs the loggable string and clears dbSuccess.
                Task.WaitAll(databasesToCheck.Select(x => Task.Run(async () =>
                    {
                        if (await x.CheckAvailability(x.NewValue!))
                            return;

                        var error = $"Cannot connect to {x.DbName} db using new connection string: {x.NewValue!.connectionStringLoggable}";
                        Log.Error(error);
                        dbSuccess = false;
                    }))
                    .ToArray());

                // A reload is requested whenever any string changed, even if probes failed.
                dynamicActionNeeded |= OrchestrationResponseAction.ReloadComponent;
                if (!dbSuccess)
                {
                    dynamicActionNeeded |= OrchestrationResponseAction.NotifyBossDbConnectionLost;
                    if (!acceptWithoutValidation)
                        return new ComponentAppSettingUpdateResult(false, noDbChanges, dynamicActionNeeded);
                }

                // The plain password, whether overridden or taken from current settings, is not
                // saved: dbPassword is replaced by its encrypted form under dbPasswordSecured.
                var encrypted = encryptionService.EncryptForConfig(password);
                configOverridesDictionary.Remove("dbPassword");
                configOverridesDictionary.Add("dbPasswordSecured", encrypted);
            }
            else
            {
                Log.Information("No changes in db related configs");
                // Unchanged database values are dropped so they aren't written back to the config
                // file.
                foreach (var config in MsAppConfigConstants.DbRelatedConfigs)
                    configOverridesDictionary.Remove(config);
            }
        }

        // Saving is skipped when only validating, or when nothing is left to save, for example
        // after every database key was dropped as unchanged.
        if (!onlyValidate && configOverridesDictionary.Count > 0)
        {
            if (!AppSettingsUtilities.TryUpdateCustomAppConfigData(configOverridesDictionary))
            {
                Log.Error("Fail to save AppSettings config file");
                return new ComponentAppSettingUpdateResult(false, noDbChanges, dynamicActionNeeded);
            }
        }

        return new ComponentAppSettingUpdateResult(true, noDbChanges, dynamicActionNeeded);
    }
}
