/*
 * Gathers Protocol Adapter data for the cloning manifest. When the MS database is reachable, it
 * merges adapter instance rows, read with retry, into the manifest. It then populates an entry for
 * each installed Windows service whose name matches a known adapter, provided that adapter's
 * appsettings contain a component id.
 */
using System.ServiceProcess;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Cloning;
using Dratavo.IoT.Common.Helpers;
namespace Dratavo.IoT.Installer.Common.Services.Cloning;

internal class PaInfoAssemblyStrategy : BaseInfoAssemblyStrategy
{
    public override string Name => "Protocol Adapters";

    public override async Task ExecuteAsync()
    {
        if (Context.MsDbAvailable)
        {
            // Instanses info from DB
            var manifestPaInstancesFromDb = await Retry.DoAsync(async () => await SQLHelper.QueryPaInstancesInfoAsync(Context.MsConnStr, Context.CommonProductVersion), Context.RetryInterval);
            AddOrUpdateManifest(manifestPaInstancesFromDb, (fromManifest, fromDb) =>
            {
                //fromManifest may belong to Installed MS
                //fromManifest has missing or default or MAY BE old values
                fromManifest.ComponentId = fromDb.ComponentId;
                // A database row without a version takes the common product version.
                fromManifest.ProductVersion = fromDb.ProductVersion ?? Context.CommonProductVersion;
                fromManifest.Fqdn = fromDb.Fqdn;
                fromManifest.Id = fromDb.Id;
                fromManifest.ClusterRole = fromDb.ClusterRole;
                fromManifest.ClusterState = fromDb.ClusterState;
                fromManifest.ClusterProtocolAdapterId = fromDb.ClusterProtocolAdapterId;
            });
        }

        // Builds the set of service names from the known adapter enum values, so only those
        // installed services are treated as adapters.
        var acceptedServices = Installer.PAsList.Select(x => x.ToString()).ToHashSet();

        // Local PA ---
        foreach (var adapter in Context.InstalledServices.Where(x => acceptedServices.Contains(x.ServiceName)).ToList())
        {
            // The parse succeeds because the names in the filter came from
            // ServiceNamesEnum.ToString.
            var paServiceEnum = Enum.Parse<ServiceNamesEnum>(adapter.ServiceName);
            if (!InstallerExtras.TryGetComponentId(Context.InstallerConfigs.ServiceConfigs[paServiceEnum].AppSettingsDestinationPath, out var componentId))
            {
                Log.Warning("{ServiceNamesEnum} is installed but invalid due to missing component id, skipping...", paServiceEnum);
                // An adapter without a component id is logged and skipped, and the remaining
                // adapters are still processed.
                continue;
            }

            PopulateComponentAsWindowsService<PaComponentInfo>(componentId, adapter);
        }
    }
}
