/*
 * Static helpers that classify a Management Server update against the cluster state recorded in
 * the database and prepare for it. DetectMsUpdateScenario compares the local component ID from
 * GetMsComponentId with the boss instance stored in the main database.
 * DefineClusterMaintenanceTimeIfRequiredAsync acts only when InstallerConfigs.MsUpdateScenario
 * already holds ClusterActiveMsUpdate, and the other helpers read the cluster port or the boss
 * lock.
 */
using Dratavo.Connect.Installer.Common.Configuration;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Common.Logging;
using System.Threading.Tasks;

namespace Dratavo.Connect.Installer.Common.Services.Clusterization
{
    public static class MsClusterizationHelpers
    {
        private static readonly ILogger Log = new LazyLogger(typeof(MsClusterizationHelpers));

        /// <summary>
        /// Used when ms_listenTo_cluster_port does not parse as an integer.
        /// </summary>
        private static readonly int DefaultClusterPort = 4651;

        /// <summary>
        /// Gets MS update scenario to include in installer config
        /// </summary>
        public static MsUpdateScenario DetectMsUpdateScenario(InstallerConfigs installerConfigs, string mainDbConnectionString, string productVersion, string? componentId = null)
        {
            var result = MsUpdateScenario.NoMsUpdate;

            // When the MS is not being installed the result stays NoMsUpdate and no database query
            // runs.
            if (installerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install)
            {
                // A caller-supplied ID takes precedence over the one stored in the MS app
                // settings.
                componentId ??= GetMsComponentId(installerConfigs);

                var bossInstanceInfo = SQLHelperSync.QueryBossInstanceInfo(mainDbConnectionString);

                // No boss instance recorded, so the update is treated as standalone.
                if (bossInstanceInfo == null)
                {
                    result = MsUpdateScenario.StandaloneMsUpdate;
                }
                else if (bossInstanceInfo.ComponentId == componentId)
                {
                    // This install's component is the current boss.
                    result = MsUpdateScenario.ClusterActiveMsUpdate;
                }
                else if (bossInstanceInfo.ProductVersion == new ProductVersion(productVersion))
                {
                    // Another instance is boss, and the update counts as failover only when the
                    // boss runs exactly this product version; any other version falls through to
                    // Invalid.
                    result = MsUpdateScenario.ClusterFailoverMsUpdate;
                }
                else
                {
                    result = MsUpdateScenario.Invalid;
                }
            }

            Log.Information("MS update scenario: {MsUpdateScenario}", result);

            return result;
        }

        /// <summary>
        /// Gets MS's Instance Component Id of specificed installer configs
        /// </summary>
        public static string? GetMsComponentId(InstallerConfigs installerConfigs, bool forceAccess = false)
        {
            // forceAccess lets callers read the ID even when the MS is not being installed.
            if (installerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install || forceAccess)
            {
                var componentIdStore = new ComponentIdStore(installerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].AppSettingsDestinationPath, Log.Wrap(), null);
                return componentIdStore.GetComponentId();
            }

            return null;
        }

        /// <summary>
        /// Gets MS cluster port from config
        /// </summary>
        public static int GetMsClusterPort(ServiceConfig configs)
        {
            if (!int.TryParse(configs.ConfigInDbOverrides["ms_listenTo_cluster_port"], out var clusterPort))
            {
                // For example "5000" yields 5000, while an empty or non-numeric value yields 4651.
                clusterPort = DefaultClusterPort;
            }

            return clusterPort;
        }

        /// <summary>
        /// Defines cluster maintenance time if MS update scenario means so
        /// </summary>
        public static async Task DefineClusterMaintenanceTimeIfRequiredAsync(InstallerConfigs installerConfigs)
        {
            if (installerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install == false)
            {
                return;
            }

            // Only an update of the active boss instance sets a maintenance time, and the scenario
            // must already be stored in the configs.
            if (installerConfigs.MsUpdateScenario != MsUpdateScenario.ClusterActiveMsUpdate)
            {
                return;
            }

            var connectionStrings = installerConfigs.GetConnectionStringFromConfig("DratavoConnectManagementServer");
            // The presence of the ClusterManagementServers table decides whether the schema
            // supports maintenance time.
            var isClusterAvailable = await SQLHelper.IsTablePresentInSchemaAsync(connectionStrings.connStr, "ClusterManagementServers")
                                                            .ConfigureAwait(false);

            var componentId = GetMsComponentId(installerConfigs);
            if (isClusterAvailable)
            {
                // Maintenance time is defined for this component for MaintenanceModePeriodSec,
                // which is 300 seconds.
                await SQLHelper.DefineMaintenanceTimeAsync(connectionStrings.connStr, componentId!, ClusterizationService.MaintenanceModePeriodSec)
                                       .ConfigureAwait(false);
            }
            else
            {
                Log.Warning("DB schema does not contain information about Maintenance Time");
            }
        }

        public static async Task<bool> IsRestoringFirstMsInClusterAsync(string connStr)
        {
            var (bossIdWithLock, lockExists) = await SQLHelper.GetBossIdWithActiveLockAsync(connStr);
            // True when no lock exists or the lock carries no boss ID, so a lock with an empty
            // boss ID still counts as restoring the first MS.
            return lockExists == false || string.IsNullOrEmpty(bossIdWithLock);
        }
    }
}
