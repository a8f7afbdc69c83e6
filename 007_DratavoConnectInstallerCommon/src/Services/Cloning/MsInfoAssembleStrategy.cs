/*
 * Gathers Management Service data for the clone manifest. When the MS database is reachable, it
 * merges the database's MS instances into the manifest. It then sets ports shared by every
 * MsComponentInfo and the cluster FQDN, and assembles the server SSL and MS cluster client
 * certificates. Next, if the local MS Windows service exists, it needs an initialized database
 * data protector to export decrypted certificates to backup. It also needs a component id before
 * it reads the tenant id and adds the local component, and it stops early without one.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Cloning;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.Logging;
using LocalSettings = Dratavo.Connect.Common.LocalSettings;

namespace Dratavo.Connect.Installer.Common.Services.Cloning;

/// <inheritdoc />
internal class MsInfoAssembleStrategy : BaseInfoAssemblyStrategy
{
    /// <inheritdoc />
    public override string Name => "Management Services";

    /// <inheritdoc />
    public override async Task ExecuteAsync()
    {
        
        if (Context.MsDbAvailable)
        {
            var msComponents = 
                await Retry.DoAsync(() => SQLHelper.QueryMsInstancesInfoAsync(Context.MsConnStr),
                    Context.RetryInterval, 3);
            
            // The callback copies identity, version, cluster port, FQDN, weight and disabled state
            // from the database row onto the matching manifest entry.
            AddOrUpdateManifest(msComponents, 
                (fromManifest, fromDb) =>
                {
                    fromManifest.ComponentId = fromDb.ComponentId;
                    fromManifest.ProductVersion = fromDb.ProductVersion;
                    
                    fromManifest.ClusterPort = fromDb.ClusterPort;
                    
                    fromManifest.Fqdn = fromDb.Fqdn;
                    fromManifest.Weight = fromDb.Weight;
                    fromManifest.Disabled = fromDb.Disabled;
                });
            // This runs after the merge so the port loop sees the MsComponentInfo entries now in
            // the manifest.
            await AssemblePortsAsync();
            await AssembleClusterFqdnAsync();

            // The server certificate uses the Ssl protocol, while the client certificate below is
            // for MS cluster traffic; both use the MS connection.
            await CloneCertificateHelpers.AssembleCertAsync(Context, CertificateType.server, Protocol.Ssl, ComponentType.ManagementServer, Context.MsConnStr);
            await CloneCertificateHelpers.AssembleCertAsync(Context, CertificateType.client, Protocol.MsCluster, ComponentType.ManagementServer, Context.MsConnStr);
        }

        var windowsService = Context.InstalledServices.FirstOrDefault(x => x.ServiceName == ServiceNamesEnum.SOTICONNECTMS.ToString());
        if (windowsService == null)
        {
            // MS not installed
            return;
        }

        // This check runs whether or not the database was reachable, so a missing protector fails
        // the whole strategy once the service is found.
        var msEncryptor = Context.InstallerEncryptor.DatabaseDataProtector
            ?? throw new System.InvalidOperationException("MS data encryptor is not initialized");
        await CloneCertificateHelpers.DecryptAndExportCertsToBackupAsync(Context, ComponentType.ManagementServer, msEncryptor);

        var msAppSettingsPath = Context.InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].AppSettingsDestinationPath;

        // Unlike LS, a missing id is an error, and returning here skips the tenant id and the
        // local component.
        if (!InstallerExtras.TryGetComponentId(msAppSettingsPath, out var msComponentId))
        {
            Log.Error("MS is installed but ComponentId is missing in the appsettings file");
            return;
        }
        
        AssembleFromAppSettings(msAppSettingsPath);

        // not from db
        PopulateComponentAsWindowsService<MsComponentInfo>(msComponentId, windowsService);
    }
    
    private async Task AssemblePortsAsync()
    {
        // All four keys are fetched in one query, and the result is used as a key/value lookup.
        var appConfigs =
                await Retry.DoAsync(() => 
                        SQLHelper.GetApplicationConfigsFromDbAsync(Context.MsConnStr,
                            ["ms_listenTo_pa_port", "msServerBindURL", "fileStorePortHttp", "fileStorePortHttps"]),
                    Context.RetryInterval, 3);

        // all these given back are the same values on all ms instances
        
        const string paPortCnfigKey = "ms_listenTo_pa_port";
        const string msPortsConfigKey = "msServerBindURL";
        const string fsHttpConfigKey = "fileStorePortHttp";
        const string fsHttpsConfigKey = "fileStorePortHttps";
        
        // The defaults apply when a key is absent or its value is not an integer; file store ports
        // have no default and stay null.
        const int defaultPaPort = 4649;
        const int defaultHttpsPort = 443;

        var paPort = defaultPaPort;
        if (appConfigs.TryGetValue(paPortCnfigKey, out var paPortVal) && int.TryParse(paPortVal, out var p))
        {
            paPort = p;
        }

        var httpsPort = defaultHttpsPort;
        if (appConfigs.TryGetValue(msPortsConfigKey, out var msPortsVal))
        {
            // assume: ip:port 
            var split = msPortsVal.Split(':');
            if (split.Length == 2 && int.TryParse(split[1], out var port))
            {
                httpsPort = port;
            }
        }

        int? fsHttp = null;
        if (appConfigs.TryGetValue(fsHttpConfigKey, out var fsHttpVal) && int.TryParse(fsHttpVal, out var h))
        {
            fsHttp = h;
        }

        int? fsHttps = null;
        if (appConfigs.TryGetValue(fsHttpsConfigKey, out var fsHttpsVal) && int.TryParse(fsHttpsVal, out var s))
        {
            fsHttps = s;
        }

        // Every MS component gets the same values and its earlier ports are overwritten, so
        // missing file store keys set FsHttpPort and FsHttpsPort to null.
        foreach (var ms in Context.Manifest.ConnectComponents.OfType<MsComponentInfo>())
        {
            ms.PaCommPort = paPort;
            ms.HttpsPort = httpsPort;
            ms.FsHttpPort = fsHttp;
            ms.FsHttpsPort = fsHttps;
        }
    }
    
    private async Task AssembleClusterFqdnAsync()
    {
        // The cluster-wide FQDN comes from the product information in the MS database and is
        // stored once on the manifest, not per component.
        var clusterFqdn = await Retry.DoAsync(() => SQLHelper.QueryProductInformationFqdnAsync(Context.MsConnStr), Context.RetryInterval, 3);
        Manifest.MsClusterFqdn = clusterFqdn;
    }

    private void AssembleFromAppSettings(string appSettingsPath)
    {
        var msAppSettingsPath = LocalSettings.Paths.GetPathForAppConfigJson(appSettingsPath);
        var jsonConfig = new JsonConfig(Log.Wrap());
        // mandatory for master to store as backup
        Manifest.TenantId = jsonConfig.ExtractSettingFromJsonFile(msAppSettingsPath, "tenantId", "AppSettings");
    }
}
