using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.HostAccess;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Common.LocalSettings;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.ManagementServer.WebEntities;
using System;
using System.Data.Common;
using System.Threading.Tasks;

namespace Dratavo.IoT.Installer.Common.Services.Clusterization;

public static class MsClusterizationHelpers
{
    /// <summary>
    /// A lazy logger lets this static class be initialized before logging is configured.
    /// </summary>
    private static readonly ILogger Log = new LazyLogger(typeof(MsClusterizationHelpers));

    /// <summary>
    /// Fallback used when the "ms_listenTo_cluster_port" override is missing or not an integer.
    /// </summary>
    private static readonly int DefaultClusterPort = 4651;

    /// <summary>
    /// Returns NoMsUpdate whenever the management server is not being installed. The scenario comes
    /// from comparing this instance with the active instance recorded in the database.
    /// </summary>
    public static MsUpdateScenario DetectMsUpdateScenario(InstallerConfigs installerConfigs, string mainDbConnectionString, string productVersion, string componentId = null)
    {
        var result = MsUpdateScenario.NoMsUpdate;
        if (installerConfigs.ServiceConfigs[ServiceNamesEnum.ManagementServer].Install)
        {
            componentId ??= GetMsComponentId(installerConfigs);

            var msBossInfo = SQLHelperSync.QueryBossInstanceInfo(mainDbConnectionString);
            if (msBossInfo == null)
            {
                // No active instance is recorded, so this is a standalone update.
                result = MsUpdateScenario.StandaloneMsUpdate;
            }
            else if (msBossInfo.ComponentId == componentId)
            {
                // This instance is the active one.
                result = MsUpdateScenario.ClusterActiveMsUpdate;
            }
            else if (msBossInfo.ProductVersion == new ProductVersion(productVersion))
            {
                // Another instance is active on the same product version, so this one joins as
                // failover. A version mismatch is Invalid.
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
    /// forceAccess reads the component id even when the management server is not being installed.
    /// </summary>
    public static string GetMsComponentId(InstallerConfigs installerConfigs, bool forceAccess = false)
    {
        if (installerConfigs.ServiceConfigs[ServiceNamesEnum.ManagementServer].Install || forceAccess)
        {
            var idProvider = new ComponentIdStore(
                installerConfigs.ServiceConfigs[ServiceNamesEnum.ManagementServer].AppSettingsDestinationPath,
                Log.Wrap());
            return idProvider.GetComponentId();
        }

        return null;
    }

    public static int GetMsClusterPort(ServiceConfig configs)
    {
        // The indexer throws if the key is absent; only a present but unparsable value falls back
        // to the default.
        if (!int.TryParse(configs.ConfigInDbOverrides["ms_listenTo_cluster_port"], out int clusterPort))
        {
            clusterPort = DefaultClusterPort;
        }

        return clusterPort;
    }

    /// <summary>
    /// Define Cluster Maintenance Time, if install/upgrade MS and update type is
    /// ClusterActiveMsUpdate.
    /// </summary>
    /// <remarks>
    /// For updates related to ClusterActivePAUpdate and ClusterFailoverMsUpdate, the
    /// actually defining Maintenance Time operation is in MS and PA installers
    /// correspondingly.
    /// </remarks>
    public static async Task DefineClusterMaintenanceTimeIfRequiredAsync(InstallerConfigs installerConfigs)
    {
        if (!installerConfigs.ServiceConfigs[ServiceNamesEnum.ManagementServer].Install)
        {
            return;
        }

        if (installerConfigs.MsUpdateScenario != MsUpdateScenario.ClusterActiveMsUpdate)
        {
            return;
        }

        var (mainDbConnectionString, _) = InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "DratavoConnectManagementServer");

        // Older schemas lack the cluster table, so the maintenance window is skipped with a
        // warning instead of failing the install.
        bool hasTableInDb = await SQLHelper.IsTablePresentInSchemaAsync(mainDbConnectionString, "ClusterManagementServers").ConfigureAwait(false);

        string msComponentId = GetMsComponentId(installerConfigs);

        if (hasTableInDb)
        {
            // The window lasts MaintenanceModePeriodSec, that is 300 seconds or five minutes.
            await SQLHelper.DefineMaintenanceTimeAsync(
                mainDbConnectionString,
                msComponentId,
                ClusterizationService.MaintenanceModePeriodSec).ConfigureAwait(false);
        }
        else
        {
            Log.Warning("DB schema does not contain information about Maintenance Time");
        }
    }

    /// <summary>
    /// Checks whether MSI/PA is rebooted while restoring the first MSI/PA in cluster after
    /// reliability test.
    /// </summary>
    /// <remarks>
    /// When restoring the first MSI or PA in cluster after reliability test, ELSE action may
    /// trigger an wrong MS or PA update scenario (ClusterActiveMsUpdate or
    /// ClusterActivePAUpdate), if rebooted. ELSE will always return active BOSS information,
    /// while other BOSSes and PAs are disposed.
    /// </remarks>
    public static async Task<bool> IsRestoringFirstMsInClusterAsync(string connStr)
    {
        (string bossId, bool acquired) = await SQLHelper.GetBossIdWithActiveLockAsync(connStr);
        // True when the lock was not acquired or no active id is recorded.
        return !acquired || string.IsNullOrEmpty(bossId);
    }
}
