/*
 * Holds the product database names and maps each database to the service that owns it and each
 * service to its primary database. GetDbInstallStates uses these names and the owner map to build
 * one install state per database in All, taking each backup flag from the installer configuration.
 */
using System.Collections.Generic;
using Dratavo.IoT.Common.Installer;

namespace Dratavo.IoT.Installer.Common
{
    /// <summary>
    /// Lists the product databases.
    /// </summary>
    public class ConnectDbs
    {
        /// <summary>
        /// Shared start of the product database names below. Master does not use it.
        /// </summary>
        public const string DbNamePrefix = "DratavoConnect";
        public const string Master = "master";
        public const string HistoricalOLD = "DratavoConnectDeviceHistory";
        public const string Historical = "DratavoConnectDeviceStateHistory";
        public const string LoggingService = "DratavoConnectLoggingService";
        public const string Main = "DratavoConnectManagementServer";
        public const string Dtd = "DratavoConnectDeviceTypeDefinition";
        public const string FileStoreService = "DratavoConnectFileStoreService";
        public const string Audit = "DratavoConnectAuditLoggingHistory";
        public const string Installer = "DratavoConnectInstaller";

        /// <summary>
        /// Seven names. Master and HistoricalOLD are left out, so nothing built from All covers
        /// them.
        /// </summary>
        public static
            readonly string[] All =
                new[] { Historical, LoggingService, Main, Dtd, FileStoreService, Audit, Installer };

        /// <summary>
        /// Databases that must be present and have at least the minimum version for a cloning operation to proceed
        /// </summary>
        public static readonly HashSet<string> RequiredForCloning = new HashSet<string>
        {
            Main,
            FileStoreService
        };

        /// <summary>
        /// Every name in All needs an entry here because GetDbInstallStates indexes it directly,
        /// and a missing key throws KeyNotFoundException. Several databases share ManagementServer
        /// as owner.
        /// </summary>
        public static Dictionary<string, ServiceNamesEnum> DbServiceMap =
            new Dictionary<string, ServiceNamesEnum>
            {
                { Main, ServiceNamesEnum.ManagementServer },
                { Historical, ServiceNamesEnum.ManagementServer },
                { LoggingService, ServiceNamesEnum.LoggingService },
                { Dtd, ServiceNamesEnum.ManagementServer },
                { FileStoreService, ServiceNamesEnum.FileStoreService },
                { Audit, ServiceNamesEnum.ManagementServer },
                { Installer, ServiceNamesEnum.ManagementServer }
            };

        /// <summary>
        /// Maps only each service's primary database. ManagementServer yields Main, not the other
        /// four databases it owns.
        /// </summary>
        public static Dictionary<ServiceNamesEnum, string> ServicePrimaryDbMap =
            new Dictionary<ServiceNamesEnum, string>
            {
                { ServiceNamesEnum.ManagementServer, Main },
                { ServiceNamesEnum.LoggingService, LoggingService },
                { ServiceNamesEnum.FileStoreService, FileStoreService }
            };

        /// <summary>
        /// Builds up a list of SqlDatabaseInstallState objects based on the values in the given installer config
        /// </summary>
        /// <param name="confs">Installer configurations</param>
        /// <returns>List of SqlDatabaseInstallState</returns>
        internal static List<SqlDatabaseInstallState> GetDbInstallStates(InstallerConfigs confs = null)
        {
            // Builds the list in the same order as All. With confs null every IsBackupRequired is
            // false, and otherwise each database reads its own SQLBackup...OnUpdate flag.
            return new List<SqlDatabaseInstallState>
            {
                new SqlDatabaseInstallState() { Name = Main, OwnerService = DbServiceMap[Main], IsBackupRequired = confs?.SQLBackupOnUpdate ?? false },
                new SqlDatabaseInstallState() { Name = Historical, OwnerService = DbServiceMap[Historical], IsBackupRequired = confs?.SQLBackupHistoryOnUpdate ?? false },
                new SqlDatabaseInstallState() { Name = LoggingService, OwnerService = DbServiceMap[LoggingService], IsBackupRequired = confs?.SQLBackupLogsOnUpdate ?? false },
                new SqlDatabaseInstallState() { Name = Dtd, OwnerService = DbServiceMap[Dtd], IsBackupRequired = confs?.SQLBackupDtdOnUpdate ?? false },
                new SqlDatabaseInstallState() { Name = FileStoreService, OwnerService = DbServiceMap[FileStoreService], IsBackupRequired = confs?.SQLBackupFsOnUpdate ?? false },
                new SqlDatabaseInstallState() { Name = Audit, OwnerService = DbServiceMap[Audit], IsBackupRequired = confs?.SQLBackupAuditOnUpdate ?? false },
                new SqlDatabaseInstallState() { Name = Installer, OwnerService = DbServiceMap[Installer], IsBackupRequired = confs?.SQLBackupInstallerOnUpdate ?? false }
            };
        }
    }
}
