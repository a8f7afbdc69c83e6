using System;
using System.Linq;
using System.Threading.Tasks;

using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Cloning;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Common.LocalSettings;

namespace Dratavo.Connect.Installer.Common.Services.Cloning;

internal class FsInfoAssembleStrategy : BaseInfoAssemblyStrategy
{
    public override string Name => "File Store Services";

    /// <summary>
    /// Database data is collected first so the manifest can hold FS components even when no local
    /// FBMS service exists.
    /// </summary>
    public override async Task ExecuteAsync()
    {
        // Step 1. Read components information from Database
        if (Context.FsDbAvailable)
        {
            // Up to 3 retries, spaced by Context.RetryInterval.
            var fsInfos = await Retry.DoAsync(() => SQLHelper.QueryFsInstancesInfoAsync(Context.FsConnStr, Context.CommonProductVersion), Context.RetryInterval, maxAttemptCount: 3);
            AddOrUpdateManifest(fsInfos, (fromManifest, fromDb) =>
            {
                fromManifest.ComponentId = fromDb.ComponentId;
                fromManifest.Fqdn = fromDb.Fqdn;
                // A missing (zero) HTTPS port in the database is taken from the app config below.
                fromManifest.HttpsPort = fromDb.HttpsPort;
                // Take note that we do not get the FileStoreRootPath, this is intentional because this value is shared across all components
                //  And will be done later
            });

            // Additional properties from FBMS app settings
            await PopulateHttpPortAsync();

            // Read common information that apply to all existing components
            await PopulateProductVersionAsync();
            // Runs after the components are added, since the version and port steps write only to
            // FS components already in the manifest.
            await PopulateFileStoreRootFolderAsync();

            // Pull FBMS https cert info from DB
            await CloneCertificateHelpers.AssembleCertAsync(Context, CertificateType.root, Protocol.Ssl, ComponentType.FileStoreService, Context.FsConnStr);
            await CloneCertificateHelpers.AssembleCertAsync(Context, CertificateType.root, Protocol.Http, ComponentType.FileStoreService, Context.FsConnStr);
            await CloneCertificateHelpers.AssembleCertAsync(Context, CertificateType.server, Protocol.Http, ComponentType.FileStoreService, Context.FsConnStr);
        }

        // Step 2. Read exists windows service info
        var windowsService = Context.InstalledServices.FirstOrDefault(x => x.ServiceName == ServiceNamesEnum.SOTICONNECTFSS.ToString());
        // Without a local FBMS service, certificates are not exported and no component is tied to
        // this machine.
        if (windowsService == null)
        {
            return; // No windows service for FS
        }

        // From step 1. we should have the component ID of the service
        // Step 3. Exporting certificates that is needed for DAL + FBMS
        var dataProtector = Context.InstallerEncryptor.DatabaseFsDataProtector ?? throw new InvalidOperationException("FS data encryptor is not initialized");
        // Throws before export when the FS data protector has not been set up.
        await CloneCertificateHelpers.DecryptAndExportCertsToBackupAsync(Context, ComponentType.FileStoreService, dataProtector);

        // Step 4. A component ID should be available from the appsettings.json file 'componentId' 
        // Continue to create the manifest item for FS
        var sconfig = Context.InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTFSS];
        // Without a componentId, the service cannot be linked to a manifest component, so it is
        // skipped.
        if (!InstallerExtras.TryGetComponentId(sconfig.AppSettingsDestinationPath, out var componentId))
        {
            Log.Error("FS is installed but ComponentId is missing in the appsettings file");
            return;
        }

        this.PopulateComponentAsWindowsService<FsComponentInfo>(componentId, windowsService);
    }

    private async Task PopulateHttpPortAsync()
    {
        var result = await Retry.DoAsync(() => SQLHelper.GetApplicationConfigsFromDbAsync(Context.FsConnStr,
                                                                                          ["PortHttp", "PortHttps"]),
                                                                                          Context.RetryInterval,
                                                                                          maxAttemptCount: 3);

        // Update all FS components in Manifest with the HTTP port from FBMS
        int httpPort;
        if (result.TryGetValue("PortHttp", out var httpPortStr))
        {
            // A missing, empty or non-numeric PortHttp becomes 4650.
            if (string.IsNullOrEmpty(httpPortStr) || !int.TryParse(httpPortStr, out httpPort))
            {
                httpPort = 4650;
            }
        }
        else
        {
            httpPort = 4650;
        }

        int httpsPort;
        if (!result.TryGetValue("PortHttps", out var httpsPortStr) || string.IsNullOrEmpty(httpsPortStr) || !int.TryParse(httpsPortStr, out httpsPort))
        {
            httpsPort = 4646;
        }

        foreach (var fsInfo in Manifest.ConnectComponents.OfType<FsComponentInfo>())
        {
            fsInfo.HttpPort = httpPort;
            // The HTTP port always comes from the settings; the HTTPS port keeps any non-zero
            // value already recorded for the component.
            fsInfo.HttpsPort = fsInfo.HttpsPort == 0 ? httpsPort : fsInfo.HttpsPort; // Take existing FS HTTPS PORT, if any, rather than FBMS
        }
    }

    private async Task PopulateProductVersionAsync()
    {
        var productVersionStr = await Retry.DoAsync(() => SQLHelper.QueryProductInformationVersionAsync(Context.FsConnStr), Context.RetryInterval, maxAttemptCount: 3);
        var productVersion = new ProductVersion(productVersionStr);
        foreach (var fsInfo in Manifest.ConnectComponents.OfType<FsComponentInfo>())
        {
            fsInfo.ProductVersion = productVersion;
        }
    }

    private async Task PopulateFileStoreRootFolderAsync()
    {
        // Populate FileStoreRootPath, try to get from AppsSetting/DB first, then if we cant find what should be the default value
        var filePath = await Retry.DoAsync(() => SQLHelper.GetApplicationConfigFromDbAsync(Context.FsConnStr, "RootFolderName"), Context.RetryInterval, maxAttemptCount: 3);

        // A null value from the database falls back to the default file store path; an empty
        // string is kept.
        Manifest.FileStoreRootPath = filePath ?? Paths.GetPathFileStoreFilesDefault();
    }
}
