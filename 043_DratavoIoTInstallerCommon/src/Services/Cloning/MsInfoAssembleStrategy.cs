/*
 * Gathers Management Service data into the cloning manifest. When the MS database is reachable, it
 * merges instance rows from the database into the manifest entries, then sets common ports, the
 * cluster FQDN and the HTTPS and CA certificates, retrying each database call at
 * Context.RetryInterval. If the MS Windows service is installed locally, it needs an initialised
 * data protector to back up decrypted certificates, then reads the component id and tenant id from
 * that service's appsettings. The steps run in this order, so the port values computed later are
 * applied to instances the database merge has just added.
 */
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Cloning;
using Dratavo.IoT.Common.Configuration;
using Dratavo.IoT.Common.Json;
using Dratavo.IoT.Common.LocalSettings;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Logging;
namespace Dratavo.IoT.Installer.Common.Services.Cloning;

internal class MsInfoAssembleStrategy : BaseInfoAssemblyStrategy
{
    public override string Name => "Management Services";

    public override async Task ExecuteAsync()
    {
        if (Context.MsDbAvailable)
        {
            // Instanses info from DB
            var manifestMsInstancesFromDb = await Retry.DoAsync(() => SQLHelper.QueryMsInstancesInfoAsync(Context.MsConnStr), Context.RetryInterval);

            // The callback receives a manifest entry and its database counterpart, and overwrites
            // the entry's id, version, cluster port, FQDN, weight and disabled flag with the
            // database values.
            AddOrUpdateManifest(manifestMsInstancesFromDb, (fromManifest, fromDb) =>
            {
                //fromManifest may belong to Installed MS
                //fromManifest has missing or default or MAY BE old values

                fromManifest.ComponentId = fromDb.ComponentId;
                fromManifest.ProductVersion = fromDb.ProductVersion;

                fromManifest.ClusterPort = fromDb.ClusterPort;
                fromManifest.Fqdn = fromDb.Fqdn;
                fromManifest.Weight = fromDb.Weight;
                fromManifest.Disabled = fromDb.Disabled;
            });

            //Commont MS Info ---

            await AssemblePortsAsync();

            // Stores the product FQDN from the MS database as the manifest's cluster FQDN.
            await AssembleClusterFqdnAsync();

            // Common Cert - DB - Does not match with installed service cert
            await CloneCertificateHelpers.AssembleCertAsync(Context, CertificateType.WindowsManagementService, Protocol.Https, ComponentType.ManagementService, Context.MsConnStr);

            // Common CA Cert - DB - Needed in Multi-server installation scenario
            await CloneCertificateHelpers.AssembleCertAsync(Context, CertificateType.WindowsManagementServiceCA, Protocol.AdapterProtocol, ComponentType.ManagementService, Context.MsConnStr);
        }

        //Local MS ---
        var windowsService = Context.InstalledServices.FirstOrDefault(x => x.ServiceName == ServiceNamesEnum.Dratavo_IoT_Connect_Management_Services.ToString());
        if (windowsService == null)
        {
            //local Management Service is not installed
            return;
        }

        // The MS data protector must be set before this point. If it is null, the strategy stops
        // with InvalidOperationException before any certificate is exported.
        var encryptionProvider = Context.InstallerEncryptor.DatabaseDataProtector ?? throw new InvalidOperationException("MS data encryptor is not initialized");

        // Key Management 
        await CloneCertificateHelpers.DecryptAndExportCertsToBackupAsync(Context, ComponentType.ManagementService, encryptionProvider);

        // this is not MsComponentInfo
        var appSettingsPath = Context.InstallerConfigs.ServiceConfigs[ServiceNamesEnum.Dratavo_IoT_Connect_Management_Services].AppSettingsDestinationPath;
        // Without a component id, the tenant id is not read and no local component is populated.
        if (!InstallerExtras.TryGetComponentId(appSettingsPath, out var componentId))
        {
            Log.Error("MS is installed but ComponentId is missing in the appsettings file");
            return;
        }

        AssembleFromAppSettings(appSettingsPath);

        var msComponent = PopulateComponentAsWindowsService<MsComponentInfo>(componentId, windowsService);
    }

    private async Task AssemblePortsAsync()
    {
        // handle db query first
        var ports = await Retry.DoAsync(async () =>
        {
            var config = new List<string>
            {
                "ms_listenTo_pa_port",
                "msServerBindURL",
                "fileStorePortHttp",
                "fileStorePortHttps"
            };
            // A single database query fetches all four keys. Keys that are missing or invalid fall
            // back to the defaults below.
            return await SQLHelper.GetApplicationConfigsFromDbAsync(Context.MsConnStr, config);
        }, Context.RetryInterval);

        // parse all configs
        // set default value (in case the config is missing/invalid)
        var paPort = 4649;
        // Port 4649 is used when the key is missing or not an integer.
        if (ports.TryGetValue("ms_listenTo_pa_port", out var paPortStr) && int.TryParse(paPortStr, out var paPortParsed))
        {
            paPort = paPortParsed;
        }

        var httpsPort = 443;
        if (ports.TryGetValue("msServerBindURL", out var msUrl))
        {
            var parts = msUrl.Split(':');
            if (parts.Length == 2 && int.TryParse(parts[1], out var httpsPortParsed))
            {
                httpsPort = httpsPortParsed;
            }
        }

        // The file store ports stay null, rather than defaulting, when the database has no valid
        // value.
        int? fsHttpPort = null;
        if (ports.TryGetValue("fileStorePortHttp", out var fsHttpPortStr) && int.TryParse(fsHttpPortStr, out var fsHttpPortParsed))
        {
            fsHttpPort = fsHttpPortParsed;
        }

        int? fsHttpsPort = null;
        if (ports.TryGetValue("fileStorePortHttps", out var fsHttpsPortStr) && int.TryParse(fsHttpsPortStr, out var fsHttpsPortParsed))
        {
            fsHttpsPort = fsHttpsPortParsed;
        }

        // Write parsed values to manifest
        foreach (var msComponentInfo in Context.Manifest.ConnectComponents.OfType<MsComponentInfo>())
        {
            // Every MS entry in the manifest gets the same port values, including entries that the
            // database merge has just added.
            msComponentInfo.PaCommPort = paPort;
            msComponentInfo.HttpsPort = httpsPort;
            msComponentInfo.FsHttpPort = fsHttpPort;
            msComponentInfo.FsHttpsPort = fsHttpsPort;
        }
    }

    private async Task AssembleClusterFqdnAsync()
    {
        // query db
        var fqdn = await Retry.DoAsync(() => SQLHelper.QueryProductInformationFqdnAsync(Context.MsConnStr), Context.RetryInterval);

        // write data
        Manifest.MsClusterFqdn = fqdn;
    }

    private void AssembleFromAppSettings(string appSettingsPath)
    {
        var configPath = Paths.GetPathForAppConfigJson(appSettingsPath);
        var jsonCfg = new JsonConfig(Log.Wrap());
        // Reads tenantId from the "AppSettings" section of the service's JSON settings file into
        // the manifest. This overwrites any tenant id the manifest already held.
        Manifest.TenantId = jsonCfg.ExtractSettingFromJsonFile(configPath, "tenantId", "AppSettings");
    }
}
