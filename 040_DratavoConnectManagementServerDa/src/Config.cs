using System;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.LocalSettings;
using Microsoft.Extensions.Configuration;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Encryption = Dratavo.Connect.Common.Encryption;

namespace Dratavo.Connect.ManagementServer.Database
{
    /// <summary>
    /// Static holder for database settings; every member stays null, false or zero until ReadAll
    /// runs, and each call to ReadAll overwrites all of them.
    /// </summary>
    public class Config
    {
        /// <summary>
        /// Kept only so Process can embed the credentials into every connection string built from
        /// them.
        /// </summary>
        private static string databaseUserId;
        private static string password;

        /// <summary>
        /// Gets the database connection string for the Main database.
        /// </summary>
        public static string ManagementServerConnection { get; private set; }

        /// <summary>
        /// Gets the database connection string for the master database.
        /// </summary>
        /// <remarks>
        ///     This connection is primarily used to create and manage databases.
        ///     Getting a database connection with this connection string lets us create the other databases
        ///      and update their connection strings at runtime.
        /// </remarks>
        public static string MasterServerConnection { get; private set; }

        /// <summary>
        /// Gets the database connection string for the Historical database.
        /// </summary>
        public static string ManagementServerHistoricalConnection { get; private set; }

        /// <summary>
        /// Gets the database connection string for Device logging service.
        /// </summary>
        public static string LoggingServiceConnection { get; private set; }

        /// <summary>
        /// Gets the main database name.
        /// </summary>
        public static string ManagementServerDbName { get; private set; }

        /// <summary>
        /// Gets the historical database name.
        /// </summary>
        public static string ManagementServerHistoricalDbName { get; private set; }

        /// <summary>
        /// Gets the db name of logging service.
        /// </summary>
        public static string LoggingServiceDbName { get; private set; }

        /// <summary>
        /// Gets the db name of file store service.
        /// </summary>
        public static string FileStoreServiceDbName { get; private set; }

        /// <summary>
        /// Gets the db name of DTD migration database.
        /// </summary>
        public static string DtdDbName { get; private set; }

        /// <summary>
        /// Gets the db name of Device Installer Service.
        /// </summary>
        public static string InstallerDbName { get; private set; }

        /// <summary>
        /// Gets the db name of audit service.
        /// </summary>
        public static string AuditDbName { get; private set; }

        /// <summary>
        /// Gets the database server name.
        /// </summary>
        public static string DBServer { get; private set; }

        /// <summary>
        /// The connection string of the db backing file store service.
        /// </summary>
        public static string FileStoreServiceConnection { get; private set; }

        /// <summary>
        /// The connection to the actual DTD migration database.
        /// </summary>
        public static string DtdDbConnection { get; private set; }

        /// <summary>
        /// Gets the device installer service connection string.
        /// </summary>
        public static string InstallerDbConnection { get; private set; }

        /// <summary>
        /// Gets the audit service connection string.
        /// </summary>
        public static string AuditDbConnection { get; private set; }

        /// <summary>
        /// The connection to the actual unit test main database.
        /// </summary>
        public static string UnitTestServerDbName { get; private set; }

        /// <summary>
        /// Gets the DB Setting - MobiControl product link.
        /// </summary>
        public static string DBSettingMobiControlLink { get; private set; }

        /// <summary>
        /// Gets the DB Setting - MobiControl product enabled flag.
        /// </summary>
        public static bool DBSettingMobiControlEnabled { get; private set; }

        /// <summary>
        /// Gets the DB Setting - Snap product link.
        /// </summary>
        public static string DBSettingSnapLink { get; private set; }

        /// <summary>
        /// Gets the DB Setting - Snap product enabled flag.
        /// </summary>
        public static bool DBSettingSnapEnabled { get; private set; }

        /// <summary>
        /// Gets the DB Setting - XSight product link.
        /// </summary>
        public static string DBSettingXsightLink { get; private set; }

        /// <summary>
        /// Gets the DB Setting - XSight product enabled flag.
        /// </summary>
        public static bool DBSettingXsightEnabled { get; private set; }

        /// <summary>
        /// Gets or sets the DB Setting - What Measurement system to use. Celsius/Fahrenheit or Metric/Imperial
        /// </summary>
        public static MeasurementSystem DbSettingMeasurementSystem { get; private set; }

        /// <summary>
        /// Gets or sets encryption key for DB
        /// </summary>
        public static string EncryptionKeySecured { get; private set; }

        /// <summary>
        /// Gets the DB Setting - Identity product link.
        /// </summary>
        public static string DBSettingIdentityLink { get; private set; }

        /// <summary>
        /// Gets the DB Setting - Identity product enabled flag.
        /// </summary>
        public static bool DBSettingIdentityEnabled { get; private set; }

        /// <summary>
        /// Set by Convert.ToInt32 in ReadAll, which yields 0 when the key is absent rather than
        /// throwing.
        /// </summary>
        public static int DBSettingTransactionTimeout { get; private set; }

        public static int DBSettingMaxTransactionTimeout { get; private set; }

        public static int DBSettingConnectionPingInterval { get; private set; }

        public static bool DBSettingGlobalProxyEnabled { get; private set; }

        public static string DBSettingSlackBaseApiAddress { get; private set; }

        /// <summary>
        /// When true, ReadAll reads dbappsettings.json relative to the working directory instead of
        /// the shared application config path.
        /// </summary>
        public static bool UseLocalConfig { get; set; } = false;

        /// <summary>
        /// Passed to every connection string and context; stays null when the key is missing, and
        /// the parsing rule belongs to ConvertSecondsToInt.
        /// </summary>
        public static int? DbCommandTimeoutSeconds { get; set; }

        private static string protocolBaseDir;

        /// <summary>
        /// Loads all configuration from appsettings.json file and populate this object with key values
        /// </summary>
        public static void ReadAll()
        {
            // The file is required, so a missing file makes Build throw before any setting is
            // assigned.
            var configFilePath = UseLocalConfig
                ? "dbappsettings.json"
                : Paths.GetPathForAppConfigJson("ManagementServer.Database");

            var configFile = new ConfigurationBuilder()
              .AddJsonFile(configFilePath, optional: false, reloadOnChange: false)
                .Build()
                .GetSection("AppSettings");

            // The protector is created from the same AppSettings section, so its own settings must
            // live in that file too.
            var decryptor = Encryption.NgEncryptionHelper.GetCertificateBasedAesProtector(configFile);
            DBServer = configFile.GetValue<string>("dbServerName");
            ManagementServerDbName = configFile.GetValue<string>("msDbName");
            ManagementServerHistoricalDbName = configFile.GetValue<string>("msHistoricalDbName");
            DtdDbName = configFile.GetValue<string>("msDtdDbName");
            InstallerDbName = configFile.GetValue<string>("msInstallerDbName");
            LoggingServiceDbName = configFile.GetValue<string>("loggingServiceDbName");
            FileStoreServiceDbName = configFile.GetValue<string>("fileStoreServiceDbName");
            AuditDbName = configFile.GetValue<string>("auditDbName");

            databaseUserId = configFile.GetValue<string>("dbUserId");
            // Holds the encrypted text first and is then overwritten in place by TryDecrypt.
            password = configFile.GetValue<string>("dbPasswordSecured");
            // The return value is ignored, so whatever TryDecrypt places in the out argument on
            // failure becomes the password used in every connection string.
            decryptor.TryDecrypt(password, out password);

            DBSettingMobiControlLink = configFile.GetValue<string>("dbSettingMobiControlLink");
            // Convert.ToBoolean treats a missing key as false but throws FormatException for text
            // other than "true" or "false", ignoring case.
            DBSettingMobiControlEnabled = Convert.ToBoolean(configFile.GetValue<string>("dbSettingMobiControlEnabled"));
            DBSettingXsightLink = configFile.GetValue<string>("dbSettingXsightLink");
            DBSettingXsightEnabled = Convert.ToBoolean(configFile.GetValue<string>("dbSettingXsightEnabled"));
            DBSettingSnapEnabled = Convert.ToBoolean(configFile.GetValue<string>("dbSettingSnapEnabled"));
            DBSettingSnapLink = configFile.GetValue<string>("dbSettingSnapLink");
            DBSettingIdentityLink = configFile.GetValue<string>("dbSettingIdentityLink");
            DBSettingIdentityEnabled = Convert.ToBoolean(configFile.GetValue<string>("dbSettingIdentityEnabled"));
            DBSettingGlobalProxyEnabled = Convert.ToBoolean(configFile.GetValue<string>("dbSettingGlobalProxyEnabled"));
            DBSettingSlackBaseApiAddress = configFile.GetValue<string>("dbSettingSlackBaseApiAddress");

            DbCommandTimeoutSeconds = configFile.GetValue<string>("sqlCommandTimeoutInSec")
                .ConvertSecondsToInt();

            // The enum is stored as its name, for example "Metric"; a missing key leaves the
            // previous value, initially the enum default.
            var dbSettingMeasurementSystem = configFile.GetValue<string>("dbSettingMeasurementSystem"); //Enum will be converted to String in appsettings.json
            if (dbSettingMeasurementSystem != null)
            {
                // Enum.Parse is case-sensitive here and throws for an unknown name, which stops
                // ReadAll before the connection strings are built.
                DbSettingMeasurementSystem = (MeasurementSystem)Enum.Parse(typeof(MeasurementSystem), dbSettingMeasurementSystem);
            }

            DBSettingTransactionTimeout = Convert.ToInt32(configFile.GetValue<string>("dbSettingTransactionTimeout"));
            DBSettingMaxTransactionTimeout = Convert.ToInt32(configFile.GetValue<string>("dbSettingMaxTransactionTimeout"));
            DBSettingConnectionPingInterval = Convert.ToInt32(configFile.GetValue<string>("dbSettingConnectionPingInterval"));

            // Must run last, since Process reads the server, database names, credentials and
            // command timeout assigned above.
            Process(Convert.ToBoolean(configFile.GetValue<string>("useWindowsIntegratedSecurity")));
        }

        /// <summary>
        /// Builds one connection string per database from the same server, credentials and timeout;
        /// only the database name differs, and only Item1 of the returned tuple is kept.
        /// </summary>
        private static void Process(bool isIntegratedSecurity)
        {
            // Connection string for Main db
            ManagementServerConnection = SQLHelper.BuildSQLConnectionString(
                    isIntegratedSecurity,
                    DBServer,
                    ManagementServerDbName,
                    databaseUserId,
                    password,
                    commandTimeoutSeconds: DbCommandTimeoutSeconds)
                .Item1;

            // Points at the server's master database so the other databases can be created and
            // managed.
            MasterServerConnection = SQLHelper.BuildSQLConnectionString(
                    isIntegratedSecurity,
                    DBServer,
                    "master",
                    databaseUserId,
                    password,
                    commandTimeoutSeconds: DbCommandTimeoutSeconds)
                .Item1;

            //Connection string for historical db
            ManagementServerHistoricalConnection = SQLHelper.BuildSQLConnectionString(
                    isIntegratedSecurity,
                    DBServer,
                    ManagementServerHistoricalDbName,
                    databaseUserId,
                    password,
                    commandTimeoutSeconds: DbCommandTimeoutSeconds)
                .Item1;

            //Connection string for logging service DB
            LoggingServiceConnection = SQLHelper.BuildSQLConnectionString(
                    isIntegratedSecurity,
                    DBServer,
                    LoggingServiceDbName,
                    databaseUserId,
                    password,
                    commandTimeoutSeconds: DbCommandTimeoutSeconds)
                .Item1;

            //Connection string for file store service DB
            FileStoreServiceConnection = SQLHelper.BuildSQLConnectionString(
                    isIntegratedSecurity,
                    DBServer,
                    FileStoreServiceDbName,
                    databaseUserId,
                    password,
                    commandTimeoutSeconds: DbCommandTimeoutSeconds)
                .Item1;

            DtdDbConnection = SQLHelper.BuildSQLConnectionString(
                    isIntegratedSecurity,
                    DBServer,
                    DtdDbName,
                    databaseUserId,
                    password,
                    commandTimeoutSeconds: DbCommandTimeoutSeconds)
                .Item1;

            InstallerDbConnection = SQLHelper.BuildSQLConnectionString(
                    isIntegratedSecurity,
                    DBServer,
                    InstallerDbName,
                    databaseUserId,
                    password,
                    commandTimeoutSeconds: DbCommandTimeoutSeconds)
                .Item1;

            AuditDbConnection = SQLHelper.BuildSQLConnectionString(
                    isIntegratedSecurity,
                    DBServer,
                    AuditDbName,
                    databaseUserId,
                    password,
                    commandTimeoutSeconds: DbCommandTimeoutSeconds)
                .Item1;
        }
    }
}
