/*
 * Gives installer code blocking access to the asynchronous database routines of SQLHelper. Each
 * public static method passes its arguments on to the matching Async method and waits for it
 * through one of two private RunSync overloads: one for tasks that produce a value, one for tasks
 * that produce none. The class has no fields, so no state is shared between calls. An exception
 * thrown by the async work reaches the caller of the sync method.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Databases;
using Dratavo.Connect.Common.DeviceTypeDefinition;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.Settings;
using System.Data;

namespace Dratavo.Connect.Installer.Common;

/// <summary>
/// Synchronous wrappers around <see cref="SQLHelper" /> methods.
/// </summary>
public class SQLHelperSync
{
    /// <summary>
    /// Like every wrapper below, this blocks the calling thread until the database round trip ends
    /// and returns the async result unchanged, so a slow server stalls the caller for the whole
    /// query.
    /// </summary>
    public static string GetLatestCustomMigrationRecord(string connectionString) =>
        RunSync(() => SQLHelper.GetLatestCustomMigrationRecordAsync(connectionString));

    public static bool DatabaseExists(string masterConnectionString, string databaseName) =>
        RunSync(() => SQLHelper.DatabaseExistsAsync(masterConnectionString, databaseName));

    public static bool DatabaseExistsAndOnline(string masterConnectionString, string databaseName) =>
        RunSync(() => SQLHelper.DatabaseExistsAndOnlineAsync(masterConnectionString, databaseName));

    /// <summary>
    /// Returns a string rather than a bool, so the caller gets the state value exactly as SQLHelper
    /// reports it, unlike the two yes/no checks above that take the same pair of arguments.
    /// </summary>
    public static string GetDatabaseState(string masterConnectionString, string databaseName) =>
        RunSync(() => SQLHelper.GetDatabaseStateAsync(masterConnectionString, databaseName));

    /// <summary>
    /// Returns one named tuple per database, pairing DbName with a CompatibilityLevel kept as a
    /// string; expectedDbNames is required here, while GetDatabasesNames below lets it default to
    /// null.
    /// </summary>
    public static List<(string DbName, string CompatibilityLevel)> ListDatabases(string connectionString, string[] expectedDbNames) =>
        RunSync(() => SQLHelper.ListDatabasesAsync(connectionString, expectedDbNames));

    /// <summary>
    /// A missing expectedDbNames is forwarded as null, so what an absent filter means is decided
    /// entirely by SQLHelper, not by this wrapper.
    /// </summary>
    public static string[] GetDatabasesNames(string connectionString, string[] expectedDbNames = null) =>
        RunSync(() => SQLHelper.GetDatabasesNamesAsync(connectionString, expectedDbNames));

    /// <summary>
    /// The bool result comes straight from SQLHelper; RestoreDatabase below takes the same three
    /// arguments in the same order: connection string, database name, backup file name.
    /// </summary>
    public static bool BackupDatabaseIfExists(string connectionString, string dbName, string backupFileName) =>
        RunSync(() => SQLHelper.BackupDatabaseIfExistsAsync(connectionString, dbName, backupFileName));

    public static void RestoreDatabase(string connectionString, string dbName, string backupFileName) =>
        RunSync(() => SQLHelper.RestoreDatabaseAsync(connectionString, dbName, backupFileName));

    /// <summary>
    /// Unlike the other wrappers, this one adds an argument of its own: the history table name is
    /// fixed to "_MigrationHistory", so callers cannot choose another table through this method.
    /// </summary>
    public static void InsertMigrationRecord(string connectionString, string dbName, string migrationFileName) =>
        RunSync(() => SQLHelper.InsertMigrationRecordAsync(connectionString, dbName, migrationFileName, "_MigrationHistory"));

    /// <summary>
    /// Reads through a different SQLHelper routine than GetLatestCustomMigrationRecord at the top,
    /// so the two latest records are fetched by separate calls.
    /// </summary>
    public static string GetLatestEfCoreMigrationRecord(string connectionString) =>
        RunSync(() => SQLHelper.GetLatestEfCoreMigrationRecordAsync(connectionString));

    public static bool DropDatabase(string connectionString, string dbName) =>
        RunSync(() => SQLHelper.DropDatabaseAsync(connectionString, dbName));

    /// <summary>
    /// The TestSqlCall array gives one value per parameter, in order: "username", "pass",
    /// "Administrator" and true fill username, passwordHash, rollName and mustChangePassword, and
    /// the "$"-prefixed first entry takes the connectionString slot.
    /// </summary>
    [TestSqlCall(["$connStrMainDb", "username", "pass", "Administrator", true])]
    public static void AddUser(string connectionString, string username, string passwordHash, string rollName, bool mustChangePassword) =>
        RunSync(() => SQLHelper.AddUserAsync(connectionString, username, passwordHash, rollName, mustChangePassword));

    [TestSqlCall(["$connStrMainDb", "username"])]
    public static bool DoesUserExist(string connectionString, string username) =>
        RunSync(() => SQLHelper.DoesUserExistAsync(connectionString, username));

    public static void SetDBProperties(string connectionString, string dbName) =>
        RunSync(() => SQLHelper.SetDBPropertiesAsync(connectionString, dbName));

    [TestSqlCall(["$connStrMainDb", "name", "clientId", "clientSecret", true])]
    public static void UpsertApiClient(string connectionString, string name, string clientId, string clientSecretSecured, bool isEditable) =>
        RunSync(() => SQLHelper.UpsertApiClientAsync(connectionString, name, clientId, clientSecretSecured, isEditable));

    [TestSqlCall(["$connStrMainDb", "name", "clientId", "clientSecret", true])]
    public static void AddApiClient(string connectionString, string name, string clientId, string clientSecretSecured, bool isEditable) =>
        RunSync(() => SQLHelper.AddApiClientAsync(connectionString, name, clientId, clientSecretSecured, isEditable));

    /// <summary>
    /// UpsertApiClient, AddApiClient and this method share the same five leading parameters; only
    /// this one returns a string and takes loginTimeoutInMin, which its TestSqlCall array sets to
    /// 30 in the sixth slot.
    /// </summary>
    [TestSqlCall(["$connStrMainDb", "name", "clientId", "clientSecret", true, 30])]
    public static string AddOrFetchApiClient(string connectionString, string name, string clientId, string clientSecretSecured, bool isEditable, int loginTimeoutInMin) =>
        RunSync(() => SQLHelper.AddOrFetchApiClientAsync(connectionString, name, clientId, clientSecretSecured, isEditable, loginTimeoutInMin));

    /// <summary>
    /// Returns the DBTableStats object built by SQLHelper; the TestSqlCall entry passes ApiClients
    /// as the tablename argument.
    /// </summary>
    [TestSqlCall(["$connStrMainDb", "ApiClients"])]
    public static DBTableStats GetTableSizeGb(string connectionString, string tablename) =>
        RunSync(() => SQLHelper.GetTableSizeGbAsync(connectionString, tablename));

    /// <summary>
    /// Forwards to GetDBSizesMBAsync and returns its dictionary unchanged, so the result holds one
    /// int per string key rather than one summed number.
    /// </summary>
    public static Dictionary<string, int> GetTotalDBSizeMB(string connectionString) =>
        RunSync(() => SQLHelper.GetDBSizesMBAsync(connectionString));

    /// <summary>
    /// Returns a named pair of a string and a double of remaining megabytes; tableNameQuery
    /// defaults to null and is forwarded as null when omitted.
    /// </summary>
    public static (string diskSpaceAvailable, double diskSizeRemainingInMBs) GetFreeDiskSpace(string connectionString, string tableNameQuery = null) =>
        RunSync(() => SQLHelper.GetFreeDiskSpaceAsync(connectionString, tableNameQuery));

    /// <summary>
    /// ExecQuery, ExecQueryScalar and ExecFileScript forward a null timeout when none is given,
    /// leaving the effective timeout to SQLHelper; ExecQueryDataTable and ExecQuerySingleRow accept
    /// no timeout at all.
    /// </summary>
    public static void ExecQuery(string connectionString, string query, int? commandTimeoutSeconds = null) =>
        RunSync(() => SQLHelper.ExecQueryAsync(connectionString, query, commandTimeoutSeconds));

    public static object ExecQueryScalar(string connectionString, string query, int? commandTimeout = null) =>
        RunSync(() => SQLHelper.ExecQueryScalarAsync(connectionString, query, commandTimeout));

    public static DataTable ExecQueryDataTable(string connectionString, string query) =>
        RunSync(() => SQLHelper.ExecQueryDataTableAsync(connectionString, query));

    public static Dictionary<string, object> ExecQuerySingleRow(string connectionString, string query) =>
        RunSync(() => SQLHelper.ExecQuerySingleRowAsync(connectionString, query));

    public static void ExecFileScript(string connectionString, string scriptFileName, int? commandTimeoutSeconds = null) =>
        RunSync(() => SQLHelper.ExecFileScriptAsync(connectionString, scriptFileName, commandTimeoutSeconds));

    [TestSqlCall(["$connStrMainDb"])]
    public static void AcceptEula(string connectionString) =>
        RunSync(() => SQLHelper.AcceptEulaAsync(connectionString));

    [TestSqlCall(["$connStrMainDb", "dek"])]
    public static void AddSecuredDataEncryptionKeys(string connectionString, string dekSecured) =>
        RunSync(() => SQLHelper.AddSecuredDataEncryptionKeysAsync(connectionString, dekSecured));

    /// <summary>
    /// Takes a BaseDataProtector after the three strings; its TestSqlCall array fills that last
    /// slot with the "$baseDataProtector" entry, following the parameter order.
    /// </summary>
    [TestSqlCall(["$connStrMainDb", "label", "component", "protocol", "$baseDataProtector"])]
    public static void UpdateEmptyCertificateDataFromInstaller(string connectionString, string label, string component, string protocol, BaseDataProtector dataProtector) =>
        RunSync(() => SQLHelper.UpdateEmptyCertificateDataFromInstallerAsync(connectionString, label, component, protocol, dataProtector));

    /// <summary>
    /// In this TestSqlCall array the last entry is an empty string for numericPkPropertyName, and
    /// the first entry names the historical database connection rather than the main one.
    /// </summary>
    [TestSqlCall(["$connStrHistoricalDb", "file", "StateHistory", ""])]
    public static void ArchiveFullDatabaseBeforeMigrationalDrop(string connectionString, string fileName, string tableName, string numericPkPropertyName) =>
        RunSync(() => SQLHelper.ArchiveFullDatabaseBeforeMigrationalDropAsync(connectionString, fileName, tableName, numericPkPropertyName));

    /// <summary>
    /// The SQL-login check and the Windows-user check below return tuples of different shapes: this
    /// one a bool with one login name, the next a bool, a user name and a List&lt;string&gt; named
    /// nested.
    /// </summary>
    [TestSqlCall(["$connStrMainDb"])]
    public static (bool hasSysAdminRole, string loginNameForSysAdmin) DoesCurrentSqlUserHaveSysAdminRole(string connectionString) =>
        RunSync(() => SQLHelper.DoesCurrentSqlUserHaveSysAdminRoleAsync(connectionString));

    [TestSqlCall(["$connStrMainDb"])]
    public static (bool hasSysAdminRole, string userInfoName, List<string> nested) DoesCurrentWindowsUserHasSysAdminRole(string connectionString) =>
        RunSync(() => SQLHelper.DoesCurrentWindowsUserHasSysAdminRoleAsync(connectionString));

    [TestSqlCall(["$connStrMainDb", "DratavoConnectManagementServer"])]
    public static bool CheckIfDbHasAnyTable(string connectionString, string dbName) =>
        RunSync(() => SQLHelper.CheckIfDbHasAnyTableAsync(connectionString, dbName));

    [TestSqlCall(["$connStrMainDb"])]
    public static string QueryProductInformationFqdn(string connectionString) =>
        RunSync(() => SQLHelper.QueryProductInformationFqdnAsync(connectionString));

    [TestSqlCall(["$connStrMainDb"])]
    public static string QueryProductInformationVersion(string connectionString) =>
        RunSync(() => SQLHelper.QueryProductInformationVersionAsync(connectionString));

    /// <summary>
    /// Takes a git hash and an FQDN besides the version, while the Fs variant below takes only the
    /// new version; whether an update is required is decided inside SQLHelper, because this method
    /// only forwards.
    /// </summary>
    public static void UpdateMsProductInformationVersionIfRequired(string connectionString, string newVersion, string gitHash, string fqdn) =>
        RunSync(() => SQLHelper.UpdateMsProductInformationVersionIfRequiredAsync(connectionString, newVersion, gitHash, fqdn));

    public static void UpdateMsProductInformationFqdnOnly(string connectionString, string fqdn) =>
        RunSync(() => SQLHelper.UpdateMsProductInformationFqdnOnlyAsync(connectionString, fqdn));

    public static void UpdateFsProductInformationVersionIfRequired(string connectionString, string newVersion) =>
        RunSync(() => SQLHelper.UpdateFsProductInformationVersionIfRequiredAsync(connectionString, newVersion));

    public static BossInstanceInfo QueryBossInstanceInfo(string connStr) =>
        RunSync(() => SQLHelper.QueryBossInstanceInfoAsync(connStr));

    /// <summary>
    /// TestSqlCall values map in order to componentId "id", host "host", port 1234 and
    /// productVersion "ver"; the int entry lines up with the int port parameter.
    /// </summary>
    [TestSqlCall(["$connStrMainDb", "id", "host", 1234, "ver"])]
    public static void UpdateInstanceClusterComponent(string connStr, string componentId, string host, int port, string productVersion) =>
        RunSync(() => SQLHelper.UpdateInstanceClusterComponentAsync(connStr, componentId, host, port, productVersion));

    public static string GetHostNameForComponent(string connStr, string componentId) =>
        RunSync(() => SQLHelper.GetHostNameForComponentAsync(connStr, componentId));

    public static void AddOrUpdateApplicationConfigs(string connStr, Dictionary<string, string> configs) =>
        RunSync(() => SQLHelper.AddOrUpdateApplicationConfigsAsync(connStr, configs));

    public static void AddOrUpdateLoggingServiceSettings(string connStr, Dictionary<string, string> configs) =>
        RunSync(() => SQLHelper.AddOrUpdateLoggingServiceSettingsAsync(connStr, configs));

    /// <summary>
    /// Calls AddOrUpdateMsFeatureToggleInternalAsync, so this public method is how installer code
    /// reaches that routine synchronously.
    /// </summary>
    public static void AddOrUpdateMsFeatureToggle(string connStr, string toggleName, bool isEnabled) =>
        RunSync(() => SQLHelper.AddOrUpdateMsFeatureToggleInternalAsync(connStr, toggleName, isEnabled));

    public static string GetApplicationConfigFromDb(string connectionString, string key) =>
        RunSync(() => SQLHelper.GetApplicationConfigFromDbAsync(connectionString, key));

    /// <summary>
    /// Takes a read-only list of keys and returns a string-to-string dictionary from a single
    /// SQLHelper call, whereas GetApplicationConfigFromDb above reads one key per call.
    /// </summary>
    public static Dictionary<string, string> GetApplicationConfigsFromDb(string connStr, IReadOnlyList<string> configKeys) =>
        RunSync(() => SQLHelper.GetApplicationConfigsFromDbAsync(connStr, configKeys));

    /// <summary>
    /// The test arguments pass an empty byte array for the zip, "$dateTimeOffset" for importAt and
    /// "1.0" for version.
    /// </summary>
    [TestSqlCall(["$connStrDtdDb", new byte[] { }, "$dateTimeOffset", "1.0"])]
    public static void ReplaceLatestDtdZipInDb(string connStr, byte[] zipBinary, DateTimeOffset importAt, string version) =>
        RunSync(() => SQLHelper.ReplaceLatestDtdZipInDbAsync(connStr, zipBinary, importAt, version));

    [TestSqlCall(["$connStrDtdDb", new byte[] { }, "$dateTimeOffset", "1.0"])]
    public static void ReplaceInstallerFileInDb(string connStr, byte[] file, DateTimeOffset importAt, string version, string runtime) =>
        RunSync(() => SQLHelper.ReplaceInstallerFileInDbAsync(connStr, file, importAt, version, runtime));

    /// <summary>
    /// Returns the package descriptor and the raw zip bytes together as a tuple; this is the read
    /// counterpart of the byte[] input to ReplaceLatestDtdZipInDb.
    /// </summary>
    [TestSqlCall(["$connStrDtdDb"])]
    public static (DtdPackageDescriptor descriptor, byte[] zipBinary) DownloadLatestDtdZipFromDb(string connStr) =>
        RunSync(() => SQLHelper.DownloadLatestDtdZipFromDbAsync(connStr));

    [TestSqlCall(["$connStrMainDb", "MS_DEK"])]
    public static string FetchSecuredDataEncryptionKey(string connStr, string name) =>
        RunSync(() => SQLHelper.FetchSecuredDataEncryptionKeyAsync(connStr, name));

    public static void AddOrUpdateEncryptionKey(string connectionString, string keyName, string keyValue) =>
        RunSync(() => SQLHelper.AddOrUpdateEncryptionKeyAsync(connectionString, keyName, keyValue));

    /// <summary>
    /// Returns content bytes together with a file path; FetchActiveFsCertificateContent below takes
    /// certificate type and protocol as strings instead of the enum types used here, and has no
    /// isFsDb or component argument.
    /// </summary>
    [TestSqlCall(["$connStrMainDb", false, "", "", "", "$baseDataProtector"])]
    public static (byte[] content, string filepath) FetchActiveCertificateContent(string connStr, bool isFsDb, ComponentType component, Dratavo.Connect.Common.Certificate.CertificateType certificateType, Dratavo.Connect.Common.Certificate.Protocol protocol, BaseDataProtector dataProtector) =>
        RunSync(() => SQLHelper.FetchActiveCertificateContentAsync(connStr, isFsDb, component, certificateType, protocol, dataProtector));

    [TestSqlCall(["$connStrFsDb", "", "", "", "$baseDataProtector"])]
    public static (byte[] content, string filepath) FetchActiveFsCertificateContent(string connStr, string certificateType, string protocol, BaseDataProtector dataProtector) =>
        RunSync(() => SQLHelper.FetchActiveFsCertificateContentAsync(connStr, certificateType, protocol, dataProtector));

    public static void UpsertFsInstance(string connectionString, FileStoreServiceInstanceDto instance) =>
        RunSync(() => SQLHelper.UpsertFsInstanceAsync(connectionString, instance));

    public static string GetFileStoreInstanceFqdn(string connectionString, string componentId) =>
        RunSync(() => SQLHelper.GetFileStoreInstanceFqdnAsync(connectionString, componentId));

    /// <summary>
    /// Returns the read-only string list produced by the SQLHelper clean-up routine; componentId
    /// and fsDbName are forwarded exactly as given.
    /// </summary>
    [TestSqlCall(["$connStrFsDb", "componentId", "fsDbName"])]
    public static IReadOnlyList<string> CleanUpFsInstanceFromDbGetPresentInstances(string connStr, string componentId, string fsDbName) =>
        RunSync(() => SQLHelper.CleanUpFsInstanceFromDbGetPresentInstancesAsync(connStr, componentId, fsDbName));

    [TestSqlCall(["$connStrFsDb"])]
    public static int CountFsInstances(string connStrFs) =>
        RunSync(() => SQLHelper.CountFsInstancesAsync(connStrFs));

    // Centralised sync bridge shared by every method in this class.
    private static T RunSync<T>(Func<Task<T>> func) => Task.Run(func).ConfigureAwait(false).GetAwaiter().GetResult();

    /// <summary>
    /// Task.Run starts the async delegate on a thread-pool thread, so awaits inside SQLHelper do
    /// not need to resume on the caller's synchronization context, such as a UI thread now blocked
    /// in GetResult; a caller with such a context could otherwise deadlock.
    /// GetAwaiter().GetResult() rethrows the task's exception directly instead of wrapping it in an
    /// AggregateException, as Wait or Result would.
    /// </summary>
    private static void RunSync(Func<Task> func) => Task.Run(func).ConfigureAwait(false).GetAwaiter().GetResult();
}
