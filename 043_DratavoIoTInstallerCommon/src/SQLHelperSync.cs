/*
 * Exposes the asynchronous database routines of SQLHelper as blocking static methods, so a caller
 * without async support gets plain return values. Each public method hands a lambda around one
 * SQLHelper call to one of the two private RunSync overloads: the generic one when a value comes
 * back, the non-generic one for void operations. Arguments are passed through as given, except in
 * the enum overload of FetchActiveCertificateContent, which turns enums into names first. RunSync
 * starts the call on the thread pool and blocks the caller until it ends, and the class keeps no
 * fields, so calls share no state here. Many methods carry a TestSqlCall attribute whose object
 * array holds one sample value per parameter, in declaration order.
 */
using Dratavo.IoT.LoggingService.Models;
using System.ComponentModel.Design;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using System.Data;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Betas;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Certificates;
using Dratavo.IoT.Common.Databases;
using Dratavo.IoT.Common.DeviceTypeDefinition;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.Common.ErrorHandling;
using Dratavo.IoT.Common.Mqtt;
using Dratavo.IoT.Common.Settings;
using Dratavo.IoT.Common.Torii;
using Dratavo.IoT.Installer.Common.Certificates;
using System.Security.Authentication;
using System.IO.Compression;
using Dratavo.IoT.Common.HostAccess;
using System.Security.Cryptography.X509Certificates;
using Dratavo.IoT.Common.Features;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Common.Encryption.SensitiveData;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Installer.Common.Validation;
using Dratavo.IoT.Common.Als;
using Serilog.Events;
using Dratavo.IoT.Common.Certificate.Validation;

namespace Dratavo.IoT.Installer.Common;

// Wrappers for SQLHelper to make is straightforward to call for powershell scripts:
public class SQLHelperSync
{
    /// <summary>
    /// Returns whatever string SQLHelper yields, null included; the nullable return type comes
    /// straight from the async call.
    /// </summary>
    public static string? GetLatestCustomMigrationRecord(string connectionString) =>
        RunSync(() => SQLHelper.GetLatestCustomMigrationRecordAsync(connectionString));

    /// <summary>
    /// These three lookups ask for a connection string to the master database plus the name to look
    /// up, not a connection string to the target database itself.
    /// </summary>
    public static bool DatabaseExists(string masterConnectionString, string databaseName) =>
        RunSync(() => SQLHelper.DatabaseExistsAsync(masterConnectionString, databaseName));

    public static bool DatabaseExistsAndOnline(string masterConnectionString, string databaseName) =>
        RunSync(() => SQLHelper.DatabaseExistsAndOnlineAsync(masterConnectionString, databaseName));

    public static string GetDatabaseState(string masterConnectionString, string databaseName) =>
        RunSync(() => SQLHelper.GetDatabaseStateAsync(masterConnectionString, databaseName));

    /// <summary>
    /// Returns a list of (dbName, state) tuples; expectedDbNames is required here, whereas
    /// GetDatabasesNames below lets it default to null.
    /// </summary>
    public static List<(string dbName, string state)> ListDatabases(string connectionString, string[] expectedDbNames) =>
        RunSync(() => SQLHelper.ListDatabasesAsync(connectionString, expectedDbNames));

    /// <summary>
    /// expectedDbNames defaults to null, so a caller may pass only the connection string; the
    /// returned array may also be null.
    /// </summary>
    public static string[]? GetDatabasesNames(string connectionString, string[]? expectedDbNames = null) =>
        RunSync(() => SQLHelper.GetDatabasesNamesAsync(connectionString, expectedDbNames));

    /// <summary>
    /// Passes back the bool from BackupDatabaseIfExistsAsync unchanged; what true or false means is
    /// decided there.
    /// </summary>
    public static bool BackupDatabaseIfExists(string connectionString, string dbName, string backupFileName) =>
        RunSync(() => SQLHelper.BackupDatabaseIfExistsAsync(connectionString, dbName, backupFileName));

    /// <summary>
    /// Returns nothing; an exception from the restore is rethrown on the calling thread by RunSync
    /// rather than left on the background task.
    /// </summary>
    public static void RestoreDatabase(string connectionString, string dbName, string backupFileName) =>
        RunSync(() => SQLHelper.RestoreDatabaseAsync(connectionString, dbName, backupFileName));

    /// <summary>
    /// The database name travels separately from the connection string, and both are passed through
    /// unchanged.
    /// </summary>
    public static void InsertMigrationRecord(string connectionString, string dbName, string migrationFileName) =>
        RunSync(() => SQLHelper.InsertMigrationRecordAsync(connectionString, dbName, migrationFileName));

    /// <summary>
    /// Like GetLatestCustomMigrationRecord it yields a nullable string, here taken from
    /// GetLatestEfCoreMigrationRecordAsync.
    /// </summary>
    public static string? GetLatestEfCoreMigrationRecord(string connectionString) =>
        RunSync(() => SQLHelper.GetLatestEfCoreMigrationRecordAsync(connectionString));

    public static bool DropDatabase(string connectionString, string dbName) =>
        RunSync(() => SQLHelper.DropDatabaseAsync(connectionString, dbName));

    /// <summary>
    /// The sample array holds five values for the five parameters: a $-prefixed connection-string
    /// token, a user name, a password hash, the role name Administrator and true for
    /// mustChangePassword.
    /// </summary>
    [TestSqlCall(new object[] { "$connStrMainDb", "username", "pass", "Administrator", true })]
    public static void AddUser(string connectionString, string username, string passwordHash, string rollName, bool mustChangePassword) =>
      RunSync(() => SQLHelper.AddUserAsync(connectionString, username, passwordHash, rollName, mustChangePassword));

    /// <summary>
    /// Blocks until DoesUserExistAsync answers and returns its bool.
    /// </summary>
    [TestSqlCall(new object[] { "$connStrMainDb", "username" })]
    public static bool DoesUserExist(string connectionString, string username) =>
        RunSync(() => SQLHelper.DoesUserExistAsync(connectionString, username));

    public static void SetDBProperties(string connectionString, string dbName) =>
        RunSync(() => SQLHelper.SetDBPropertiesAsync(connectionString, dbName));

    // clientSecretSecured - aka base64encoded cipher knowing the way configwiz catches it
    [TestSqlCall(new object[] { "$connStrMainDb", "name", "clientId", "clientSecret", true })]
    public static void UpsertApiClient(string connectionString, string name, string clientId, string clientSecretSecured, bool isEditable) =>
       RunSync(() => SQLHelper.UpsertApiClientAsync(connectionString, name, clientId, clientSecretSecured, isEditable));

    /// <summary>
    /// Same signature and sample arguments as UpsertApiClient, but forwards to AddApiClientAsync
    /// instead of UpsertApiClientAsync.
    /// </summary>
    [TestSqlCall(new object[] { "$connStrMainDb", "name", "clientId", "clientSecret", true })]
    public static void AddApiClient(string connectionString, string name, string clientId, string clientSecretSecured, bool isEditable) =>
       RunSync(() => SQLHelper.AddApiClientAsync(connectionString, name, clientId, clientSecretSecured, isEditable));

    /// <summary>
    /// The sample array adds 30 as a sixth value for loginTimeoutInMin; unlike the two client calls
    /// above, this one returns a string from AddOrFetchApiClientAsync.
    /// </summary>
    [TestSqlCall(new object[] { "$connStrMainDb", "name", "clientId", "clientSecret", true, 30 })]
    public static string AddOrFetchApiClient(string connectionString, string name, string clientId, string clientSecretSecured, bool isEditable, int loginTimeoutInMin) =>
       RunSync(() => SQLHelper.AddOrFetchApiClientAsync(connectionString, name, clientId, clientSecretSecured, isEditable, loginTimeoutInMin));

    /// <summary>
    /// Returns a DBTableStats object; the sample call points it at the ApiClients table.
    /// </summary>
    [TestSqlCall(new object[] { "$connStrMainDb", "ApiClients" })]
    public static DBTableStats GetTableSizeGb(string connectionString, string tablename) =>
        RunSync(() => SQLHelper.GetTableSizeGbAsync(connectionString, tablename));

    /// <summary>
    /// Forwards to GetDBSizesMBAsync and returns its dictionary of string keys to int values as is.
    /// </summary>
    public static Dictionary<string, int> GetTotalDBSizeMB(string connectionString) =>
        RunSync(() => SQLHelper.GetDBSizesMBAsync(connectionString));

    /// <summary>
    /// Returns a tuple of a database name and a double of free megabytes; tableNameQuery may be
    /// left out and is then passed on as null.
    /// </summary>
    public static (string dbName, double freeSpaceMB) GetFreeDiskSpace(string connectionString, string tableNameQuery = null) =>
        RunSync(() => SQLHelper.GetFreeDiskSpaceAsync(connectionString, tableNameQuery));

    /// <summary>
    /// commandTimeoutSeconds defaults to null and is handed through, so the timeout choice rests
    /// with ExecQueryAsync.
    /// </summary>
    public static void ExecQuery(string connectionString, string query, int? commandTimeoutSeconds = null) =>
        RunSync(() => SQLHelper.ExecQueryAsync(connectionString, query, commandTimeoutSeconds));

    /// <summary>
    /// Same shape as ExecQuery but returns the object from ExecQueryScalarAsync, which may be null.
    /// </summary>
    public static object? ExecQueryScalar(string connectionString, string query, int? commandTimeout = null) =>
        RunSync(() => SQLHelper.ExecQueryScalarAsync(connectionString, query, commandTimeout));

    /// <summary>
    /// This wrapper and ExecQuerySingleRow take no timeout argument; they return a nullable
    /// DataTable and a nullable string-to-object dictionary respectively.
    /// </summary>
    public static DataTable? ExecQueryDataTable(string connectionString, string query) =>
        RunSync(() => SQLHelper.ExecQueryDataTableAsync(connectionString, query));

    public static Dictionary<string, object>? ExecQuerySingleRow(string connectionString, string query) =>
        RunSync(() => SQLHelper.ExecQuerySingleRowAsync(connectionString, query));

    /// <summary>
    /// Takes a script file name instead of query text; the optional timeout is passed through as in
    /// ExecQuery.
    /// </summary>
    public static void ExecFileScript(string connectionString, string scriptFileName, int? commandTimeoutSeconds = null) =>
        RunSync(() => SQLHelper.ExecFileScriptAsync(connectionString, scriptFileName, commandTimeoutSeconds));

    /// <summary>
    /// The sample array holds only the connection-string token, matching the single parameter.
    /// </summary>
    [TestSqlCall(new object[] { "$connStrMainDb" })]
    public static void AcceptEula(string connectionString) =>
        RunSync(() => SQLHelper.AcceptEulaAsync(connectionString));

    /// <summary>
    /// dekSecured is forwarded as given; no conversion or encoding happens in this wrapper.
    /// </summary>
    [TestSqlCall(new object[] { "$connStrMainDb", "dek" })]
    public static void AddSecuredDataEncryptionKeys(string connectionString, string dekSecured) =>
        RunSync(() => SQLHelper.AddSecuredDataEncryptionKeysAsync(connectionString, dekSecured));

    /// <summary>
    /// The dataProtector object is passed straight through to the async call together with the
    /// three strings.
    /// </summary>
    [TestSqlCall(new object[] { "$connStrMainDb", "label", "component", "protocol", "$baseDataProtector" })]
    public static void UpdateEmptyCertificateDataFromInstaller(string connectionString, string label, string component, string protocol, BaseDataProtector dataProtector) =>
        RunSync(() => SQLHelper.UpdateEmptyCertificateDataFromInstallerAsync(connectionString, label, component, protocol, dataProtector));

    /// <summary>
    /// The sample arguments use the historical-database connection token and the StateHistory
    /// table, with an empty string for numericPkPropertyName.
    /// </summary>
    [TestSqlCall(new object[] { "$connStrHistoricalDb", "file", "StateHistory", "" })]
    public static void ArchiveFullDatabaseBeforeMigrationalDrop(string connectionString, string fileName, string tableName, string numericPkPropertyName) =>
        RunSync(() => SQLHelper.ArchiveFullDatabaseBeforeMigrationalDropAsync(connectionString,  fileName,  tableName,  numericPkPropertyName));

    /// <summary>
    /// Returns the bool and the attemptedQuery string from the async call together as one tuple.
    /// </summary>
    [TestSqlCall(new object[] { "$connStrMainDb" })]
    public static (bool hasSysAdminRole, string attemptedQuery) DoesCurrentSqlUserHaveSysAdminRole(string connectionString)
        => RunSync(() => SQLHelper.DoesCurrentSqlUserHaveSysAdminRoleAsync(connectionString));

    /// <summary>
    /// Extends the tuple of the SQL-user check with a third element, a list of dbUserGroups.
    /// </summary>
    [TestSqlCall(new object[] { "$connStrMainDb" })]
    public static (bool hasSysAdminRole, string attemptedQuery, List<string> dbUserGroups) DoesCurrentWindowsUserHasSysAdminRole(string connectionString)
        => RunSync(() => SQLHelper.DoesCurrentWindowsUserHasSysAdminRoleAsync(connectionString));

    /// <summary>
    /// Returns the bool from CheckIfDbHasAnyTableAsync for the named database.
    /// </summary>
    [TestSqlCall(new object[] { "$connStrMainDb", "DratavoConnectManagementServer" })]
    public static bool CheckIfDbHasAnyTable(string connectionString, string dbName)
        => RunSync(() => SQLHelper.CheckIfDbHasAnyTableAsync(connectionString, dbName));

    /// <summary>
    /// Both product-information queries take only the connection string and return nullable
    /// strings.
    /// </summary>
    [TestSqlCall(new object[] { "$connStrMainDb" })]
    public static string? QueryProductInformationFqdn(string connectionString)
        => RunSync(() => SQLHelper.QueryProductInformationFqdnAsync(connectionString));

    [TestSqlCall(new object[] { "$connStrMainDb" })]
    public static string? QueryProductInformationVersion(string connectionString)
        => RunSync(() => SQLHelper.QueryProductInformationVersionAsync(connectionString));

    /// <summary>
    /// gitHash and fqdn are passed along with newVersion to the async call, which receives all
    /// three unchanged.
    /// </summary>
    public static void UpdateMsProductInformationVersionIfRequired(string connectionString, string newVersion, string gitHash, string fqdn)
        => RunSync(() => SQLHelper.UpdateMsProductInformationVersionIfRequiredAsync(connectionString, newVersion, gitHash, fqdn));

    public static void UpdateMsProductInformationFqdnOnly(string connectionString, string fqdn)
        => RunSync(() => SQLHelper.UpdateMsProductInformationFqdnOnlyAsync(connectionString, fqdn));

    /// <summary>
    /// The Fs variant takes only the new version, with no gitHash or fqdn.
    /// </summary>
    public static void UpdateFsProductInformationVersionIfRequired(string connectionString, string newVersion)
        => RunSync(() => SQLHelper.UpdateFsProductInformationVersionIfRequiredAsync(connectionString, newVersion));

    public static BossInstanceInfo? QueryBossInstanceInfo(string connStr)
        => RunSync(() => SQLHelper.QueryBossInstanceInfoAsync(connStr));

    /// <summary>
    /// The sample values include the int 1234, matching port, the only int parameter, in fourth
    /// position.
    /// </summary>
    [TestSqlCall(new object[] { "$connStrMainDb", "id", "host", 1234, "ver" })]
    public static void UpdateInstanceClusterComponent(string connStr, string componentId, string host, int port, string productVersion)
        => RunSync(() => SQLHelper.UpdateInstanceClusterComponentAsync(connStr, componentId, host, port, productVersion));

    public static string? GetHostNameForComponent(string connStr, string componentId)
        => RunSync(() => SQLHelper.GetHostNameForComponentAsync(connStr, componentId));

    /// <summary>
    /// This method and AddOrUpdateLoggingServiceSettings each take a whole dictionary of string
    /// pairs and pass it unchanged to the matching async call.
    /// </summary>
    public static void AddOrUpdateApplicationConfigs(string connStr, Dictionary<string, string> configs)
        => RunSync(() => SQLHelper.AddOrUpdateApplicationConfigsAsync(connStr, configs));

    public static void AddOrUpdateLoggingServiceSettings(string connStr, Dictionary<string, string> configs)
        => RunSync(() => SQLHelper.AddOrUpdateLoggingServiceSettingsAsync(connStr, configs));

    /// <summary>
    /// Forwards to AddOrUpdateMsFeatureToggleInternalAsync, whose name differs from this wrapper's.
    /// </summary>
    public static void AddOrUpdateMsFeatureToggle(string connStr, string toggleName, bool isEnabled)
        => RunSync(() => SQLHelper.AddOrUpdateMsFeatureToggleInternalAsync(connStr, toggleName, isEnabled));

    /// <summary>
    /// Returns one nullable value for a key; GetApplicationConfigsFromDb below takes a read-only
    /// key list and returns a dictionary instead.
    /// </summary>
    public static string? GetApplicationConfigFromDb(string connectionString, string key)
        => RunSync(() => SQLHelper.GetApplicationConfigFromDbAsync(connectionString, key));

    public static Dictionary<string, string> GetApplicationConfigsFromDb(string connStr, IReadOnlyList<string> configKeys)
        => RunSync(() => SQLHelper.GetApplicationConfigsFromDbAsync(connStr, configKeys));

    /// <summary>
    /// The sample array passes an empty byte array, a $dateTimeOffset token and the version string
    /// 1.0.
    /// </summary>
    [TestSqlCall(new object[] { "$connStrDtdDb", new byte[] { }, "$dateTimeOffset", "1.0" })]
    public static void ReplaceLatestDtdZipInDb(string connStr, byte[] zipBinary, DateTimeOffset importAt, string version)
        => RunSync(() => SQLHelper.ReplaceLatestDtdZipInDbAsync(connStr, zipBinary, importAt, version));

    /// <summary>
    /// Same parameter shape and sample array as ReplaceLatestDtdZipInDb, but forwards to
    /// ReplaceInstallerFileInDbAsync.
    /// </summary>
    [TestSqlCall(new object[] { "$connStrDtdDb", new byte[] { }, "$dateTimeOffset", "1.0" })]
    public static void ReplaceInstallerFileInDb(string connStr, byte[] file, DateTimeOffset importAt, string version)
        => RunSync(() => SQLHelper.ReplaceInstallerFileInDbAsync(connStr, file, importAt, version));

    /// <summary>
    /// Returns the package descriptor and the zip bytes as a tuple; either part may be null.
    /// </summary>
    [TestSqlCall(new object[] { "$connStrDtdDb" })]
    public static (DtdPackageDescriptor? info, byte[]? data) DownloadLatestDtdZipFromDb(string connStr)
        => RunSync(() => SQLHelper.DownloadLatestDtdZipFromDbAsync(connStr));

    /// <summary>
    /// The sample call asks for the key named MS_DEK.
    /// </summary>
    [TestSqlCall(new object[] { "$connStrMainDb", "MS_DEK" })]
    public static string? FetchSecuredDataEncryptionKey(string connStr, string name)
        => RunSync(() => SQLHelper.FetchSecuredDataEncryptionKeyAsync(connStr, name));

    public static void AddOrUpdateEncryptionKey(string connectionString, string keyName, string keyValue)
        => RunSync(() => SQLHelper.AddOrUpdateEncryptionKeyAsync(connectionString, keyName, keyValue));

    /// <summary>
    /// Converts each enum argument to its constant name with Enum.GetName, then calls the same
    /// async method as the string overload below. A value not defined in its enum becomes null.
    /// </summary>
    [TestSqlCall(new object[] { "$connStrMainDb", false, "", "", "", "$baseDataProtector" })]
    public static (byte[]? rawData, string? thumbprint) FetchActiveCertificateContent(string connStr, bool isFsDb, ComponentType component, CertificateType certificateType,
        Protocol protocol, BaseDataProtector dataProtector)
        => RunSync(() => SQLHelper.FetchActiveCertificateContentAsync(connStr, isFsDb, Enum.GetName(typeof(ComponentType), component),
            Enum.GetName(typeof(CertificateType), certificateType), Enum.GetName(typeof(Protocol), protocol), dataProtector));

    /// <summary>
    /// String overload: component, certificateType and protocol are passed as given, for callers
    /// holding names rather than enum values.
    /// </summary>
    [TestSqlCall(new object[] { "$connStrMainDb", false, "", "", "", "$baseDataProtector" })]
    public static (byte[]? rawData, string? thumbprint) FetchActiveCertificateContent(string connStr, bool isFsDb, string component, string certificateType, string protocol, BaseDataProtector dataProtector)
        => RunSync(() => SQLHelper.FetchActiveCertificateContentAsync(connStr, isFsDb, component, certificateType, protocol, dataProtector));

    /// <summary>
    /// Takes no isFsDb flag or component and forwards to FetchActiveFsCertificateContentAsync.
    /// </summary>
    [TestSqlCall(new object[] { "$connStrFsDb", "", "", "", "$baseDataProtector" })]
    public static (byte[]? rawData, string? thumbprint) FetchActiveFsCertificateContent(string connStr, string certificateType, string protocol, BaseDataProtector dataProtector)
        => RunSync(() => SQLHelper.FetchActiveFsCertificateContentAsync(connStr, certificateType, protocol, dataProtector));

    public static void UpsertFsInstance(string connectionString, FileStoreServiceInstanceDto instance) =>
        RunSync(() => SQLHelper.UpsertFsInstanceAsync(connectionString, instance));

    public static string? GetFileStoreInstanceFqdn(string connectionString, string componentId) =>
        RunSync(() => SQLHelper.GetFileStoreInstanceFqdnAsync(connectionString, componentId));

    /// <summary>
    /// Returns the read-only list of strings produced by
    /// CleanUpFsInstanceFromDbGetPresentInstancesAsync.
    /// </summary>
    [TestSqlCall(new object[] { "$connStrFsDb", "componentId", "fsDbName" })]
    public static IReadOnlyList<string> CleanUpFsInstanceFromDbGetPresentInstances(string connStr, string componentId, string fsDbName) =>
        RunSync(() => SQLHelper.CleanUpFsInstanceFromDbGetPresentInstancesAsync(connStr, componentId, fsDbName));

    [TestSqlCall(new object[] { "$connStrFsDb" })]
    public static int CountFsInstances(string connStrFs) =>
        RunSync(() => SQLHelper.CountFsInstancesAsync(connStrFs));

    /// <summary>
    /// Task.Run starts the call on a thread-pool thread, so it does not run on the caller's
    /// synchronization context. GetAwaiter().GetResult() then blocks until it finishes and rethrows
    /// the task's exception directly instead of wrapping it in an AggregateException.
    /// </summary>
    private static TResult RunSync<TResult>(Func<Task<TResult>> func) => Task.Run(func).ConfigureAwait(false).GetAwaiter().GetResult();

    /// <summary>
    /// Non-generic twin of the method above, for calls returning a plain Task: nothing comes back,
    /// and only a failure surfaces, as a rethrown exception.
    /// </summary>
    private static void RunSync(Func<Task> func) => Task.Run(func).ConfigureAwait(false).GetAwaiter().GetResult();
}
