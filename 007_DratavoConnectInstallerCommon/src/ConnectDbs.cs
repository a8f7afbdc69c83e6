using Dratavo.Connect.Common.Installer;
using System.Collections.Generic;

namespace Dratavo.Connect.Installer.Common
{
    /// <summary>
    /// Known Database Names
    /// </summary>
    public class ConnectDbs
    {
        //Connect only SQL DBS
        public const string DbNamePrefix = "DratavoConnect";
        /// <summary>
        /// SQL Server's system database, not a Connect database. It is left out of All and has no
        /// entry in DbServiceMap.
        /// </summary>
        public const string Master = "master";
        /// <summary>
        /// This name is absent from All, GetDbInstallStates and DbServiceMap, so indexing
        /// DbServiceMap with it throws KeyNotFoundException.
        /// </summary>
        public const string HistoricalOLD = "DratavoConnectDeviceHistory";
        public const string Historical = "DratavoConnectDeviceStateHistory";
        public const string LoggingService = "DratavoConnectLoggingService";
        public const string Main = "DratavoConnectManagementServer";
        public const string Dtd = "DratavoConnectDeviceTypeDefinition";
        public const string FileStoreService = "DratavoConnectFileStoreService";
        public const string Audit = "DratavoConnectAuditLoggingHistory";
        public const string Installer = "DratavoConnectInstaller";

        /// <summary>
        /// The seven Connect databases, without Master and HistoricalOLD. The same seven names key
        /// DbServiceMap and appear in GetDbInstallStates, so adding a database means updating all
        /// three.
        /// </summary>
        public static readonly string[] All = [Historical, LoggingService, Main, Dtd, FileStoreService, Audit, Installer];

        /// <summary>
        /// Contains the names of the SQL DB which are essential for cloning Connect. This includes the configuration database (Main DB) and the file
        /// store database (FS DB).
        /// </summary>
        public static readonly HashSet<string> RequiredForCloning = new()  { Main, FileStoreService };

        /// <summary>
        /// Get the SQL database installer state.
        /// </summary>
        /// <param name="confs">InstallerConfigs which may contains database specific backup configs</param>
        /// <returns>SqlDatabaseInstallState</returns>
        internal static List<SqlDatabaseInstallState> GetDbInstallStates(InstallerConfigs confs = null)
        {
            // Each entry indexes DbServiceMap, so a name with no map entry throws
            // KeyNotFoundException here. When confs is null, every IsBackupRequired is false. The
            // order differs from All, because Main comes first here. Five of the seven entries
            // resolve to DratavoConnectManagementServer as owner.
            List<SqlDatabaseInstallState> dbInstallStates =
            [
                new()
                {
                    Name = Main,
                    OwnerService = DbServiceMap[Main],
                    IsBackupRequired = confs?.SQLBackupOnUpdate ?? false,
                },
                new()
                {
                    Name = Historical,
                    OwnerService = DbServiceMap[Historical],
                    IsBackupRequired = confs?.SQLBackupHistoryOnUpdate ?? false,
                },
                new()
                {
                    Name = LoggingService,
                    OwnerService = DbServiceMap[LoggingService],
                    IsBackupRequired = confs?.SQLBackupLogsOnUpdate ?? false,
                },
                new()
                {
                    Name = Dtd,
                    OwnerService = DbServiceMap[Dtd],
                    IsBackupRequired = confs?.SQLBackupDtdOnUpdate ?? false,
                },
                new()
                {
                    Name = FileStoreService,
                    OwnerService = DbServiceMap[FileStoreService],
                    IsBackupRequired = confs?.SQLBackupFsOnUpdate ?? false,
                },
                new()
                {
                    Name = Audit,
                    OwnerService = DbServiceMap[Audit],
                    IsBackupRequired = confs?.SQLBackupAuditOnUpdate ?? false,
                },
                new()
                {
                    Name = Installer,
                    OwnerService = DbServiceMap[Installer],
                    IsBackupRequired = confs?.SQLBackupInstallerOnUpdate ?? false,
                },
            ];

            // A new list is built on every call, so a caller may change the states without
            // affecting later calls.
            return dbInstallStates;
        }

        /// <summary>
        /// Maps Database name to ServiceNameEnum.
        /// This is used to associate database with corresponding service.
        /// Will be used for DB timeout conf etc.
        /// </summary>
        public static Dictionary<string, ServiceNamesEnum> DbServiceMap = new()
        {
            {  Main, ServiceNamesEnum.SOTICONNECTMS },
            {  Historical, ServiceNamesEnum.SOTICONNECTMS },
            {  LoggingService, ServiceNamesEnum.SOTICONNECTLS },
            {  Dtd, ServiceNamesEnum.SOTICONNECTMS },
            {  FileStoreService, ServiceNamesEnum.SOTICONNECTFSS },
            {  Audit, ServiceNamesEnum.SOTICONNECTMS },
            {  Installer, ServiceNamesEnum.SOTICONNECTMS }
        };

        /// <summary>
        /// Maps ServiceNameEnum to Database name.
        /// The Database name is the primary one.
        /// This is used to associate service with its primary database.
        /// Will be used for testing database connection in service
        /// management cs.
        /// </summary>
        public static Dictionary<ServiceNamesEnum, string> ServicePrimaryDbMap = new()
        {
            { ServiceNamesEnum.SOTICONNECTMS, Main },
            { ServiceNamesEnum.SOTICONNECTLS, LoggingService },
            { ServiceNamesEnum.SOTICONNECTFSS, FileStoreService },
        };
    }
}
